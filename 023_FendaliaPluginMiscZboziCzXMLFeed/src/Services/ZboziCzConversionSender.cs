/*
 * Reports a placed order to the Zbozi.cz backend conversion endpoint. SendAsync loads the plugin
 * settings for the current store and reads the order's items and its customer. It builds an
 * anonymous payload holding the private key, the order id, the customer email and a cart line per
 * order item. That payload is serialized with Newtonsoft.Json and POSTed as UTF-8 JSON to a URL
 * containing EstablishmentID. A non-success response is turned into an exception, so the caller
 * sees the failure.
 */
using Nop.Core;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Orders;
using Nop.Services.Catalog;
using Nop.Services.Configuration;
using Nop.Services.Customers;
using Nop.Services.Orders;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Fendalia.Plugin.Misc.ZboziCzXMLFeed.Services
{
    public class ZboziCzConversionSender
    {
        private readonly IHttpClientFactory _httpClientFactory;
        private readonly ISettingService _settingService;
        private readonly IStoreContext _storeContext;
        private readonly IOrderService _orderService;
        private readonly IProductService _productService;
        private readonly ICustomerService _customerService;

        public ZboziCzConversionSender(
            IHttpClientFactory httpClientFactory,
            ISettingService settingService,
            IStoreContext storeContext,
            IOrderService orderService,
            IProductService productService,
            ICustomerService customerService)
        {
            _httpClientFactory = httpClientFactory;
            _settingService = settingService;
            _storeContext = storeContext;
            _orderService = orderService;
            _productService = productService;
            _customerService = customerService;
        }

        public async Task SendAsync(Order order)
        {
            // Settings are resolved for the store of the current request context through
            // IStoreContext, not from a field on the order.
            var storeId = (await _storeContext.GetCurrentStoreAsync()).Id;
            var settings = await _settingService.LoadSettingAsync<ZboziCzXMLFeedSettings>(storeId);
            var orderItems = await _orderService.GetOrderItemsAsync(order.Id);
            // If no customer is found, email is null and is serialized as a JSON null.
            var customer = await _customerService.GetCustomerByIdAsync(order.CustomerId);
            var email = customer?.Email;

            var cart = new List<object>();
            foreach (var item in orderItems)
            {
                // Each product is looked up one item at a time. A missing product gives the
                // placeholder name instead of an exception.
                var product = await _productService.GetProductByIdAsync(item.ProductId);
                // Math.Round with two digits uses banker's rounding by default. For example,
                // 10.125 becomes 10.12 and 10.135 becomes 10.14.
                cart.Add(new
                {
                    itemId = item.ProductId.ToString(),
                    productName = product?.Name ?? "(bez názvu)",
                    unitPrice = Math.Round(item.UnitPriceInclTax, 2),
                    quantity = item.Quantity
                });
            }

            // Anonymous-type property names are serialized exactly as written, so these lowercase
            // names are the JSON field names sent.
            var conversion = new
            {
                privateKey = settings.ZboziCzPrivateKey,
                inWeek = true,
                orderId = order.Id.ToString(),
                email = email,
                cart = cart
            };

            // EstablishmentID is an int and is interpolated as-is. For example, 1234 gives the
            // path /action/1234/conversion/backend, and an unset value gives 0.
            var url = $"https://sandbox.zbozi.cz/action/{settings.EstablishmentID}/conversion/backend";
            var client = _httpClientFactory.CreateClient();

            var request = new HttpRequestMessage(HttpMethod.Post, url)
            {
                Content = new StringContent(
                    Newtonsoft.Json.JsonConvert.SerializeObject(conversion),
                    Encoding.UTF8,
                    "application/json")
            };

            var response = await client.SendAsync(request);
            if (!response.IsSuccessStatusCode)
            {
                // The response body is read only on failure, so the exception message carries both
                // the status code and the server's text.
                var errorContent = await response.Content.ReadAsStringAsync();
                throw new HttpRequestException($"Zbozi.cz conversion failed: {response.StatusCode} - {errorContent}");
            }
        }
    }
}
