/*
 * Posts a completed order to the Zbozi.cz backend conversion endpoint. SendAsync loads the current
 * store's plugin settings, gathers the order's items, each product's name and the customer's
 * email, builds a JSON body with the private key, testing flag, order id, email and cart, and
 * posts it to the sandbox or live URL for the configured establishment id. Any exception along the
 * way is logged and swallowed, so callers carry on.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Fendalia.Plugin.Misc.ZboziCzXMLFeed.Infrastructure.Settings;
using Newtonsoft.Json;
using Nop.Core;
using Nop.Core.Domain.Orders;
using Nop.Services.Catalog;
using Nop.Services.Configuration;
using Nop.Services.Customers;
using Nop.Services.Logging;
using Nop.Services.Orders;

namespace Fendalia.Plugin.Misc.ZboziCzXMLFeed.Services.Implementations
{
    public class ZboziCzConversionSender
    {
        private readonly IHttpClientFactory _httpClientFactory;
        private readonly ISettingService _settingService;
        private readonly IStoreContext _storeContext;
        private readonly IOrderService _orderService;
        private readonly IProductService _productService;
        private readonly ICustomerService _customerService;
        private readonly ILogger _logger;

        public ZboziCzConversionSender(
            IHttpClientFactory httpClientFactory,
            ISettingService settingService,
            IStoreContext storeContext,
            IOrderService orderService,
            IProductService productService,
            ICustomerService customerService,
            ILogger logger)
        {
            _httpClientFactory = httpClientFactory;
            _settingService = settingService;
            _storeContext = storeContext;
            _orderService = orderService;
            _productService = productService;
            _customerService = customerService;
            _logger = logger;
        }

        public async Task SendAsync(Order order)
        {
            try
            {
                var storeId = (await _storeContext.GetCurrentStoreAsync()).Id;
                var settings = await _settingService.LoadSettingAsync<ZboziCzXMLFeedSettings>(storeId);

                var orderItems = await _orderService.GetOrderItemsAsync(order.Id);
                var customer = await _customerService.GetCustomerByIdAsync(order.CustomerId);
                // A missing customer leaves email null, which Newtonsoft writes as null in the
                // body under its default settings.
                var email = customer?.Email;

                var cart = new List<object>();

                foreach (var item in orderItems)
                {
                    // One product lookup per order line; a deleted product falls back to the
                    // placeholder name.
                    var product = await _productService.GetProductByIdAsync(item.ProductId);
                    // unitPrice uses Math.Round on a decimal with its default to-even rounding, so
                    // 12.345 becomes 12.34 and 12.355 becomes 12.36.
                    cart.Add(new
                    {
                        id = item.ProductId.ToString(),
                        productName = product?.Name ?? "(bez názvu)",
                        unitPrice = Math.Round(item.UnitPriceInclTax, 2),
                        amount = item.Quantity
                    });
                }

                var enableTesting = settings.EnableTesting;
                var afsKey = settings.ZboziCzPrivateKey;
                var orderId = order.Id.ToString();

                // JSON property names come straight from these anonymous member names, so renaming
                // one changes the field sent.
                var postJsonObject = new
                {
                    key = afsKey,
                    testing = enableTesting,
                    orderId = orderId,
                    email = email,
                    cart = cart
                };

                // The testing setting chooses both the sandbox host and the testing flag sent in
                // the body; EstablishmentID is placed in the path as is.
                var apiUrl = enableTesting
                    ? $"https://sandbox.zbozi.cz/action/{settings.EstablishmentID}/conversion/backend"
                    : $"https://www.zbozi.cz/action/{settings.EstablishmentID}/conversion/backend";

                var client = _httpClientFactory.CreateClient();
                var request = new HttpRequestMessage(HttpMethod.Post, apiUrl)
                {
                    Content = new StringContent(JsonConvert.SerializeObject(postJsonObject), Encoding.UTF8, "application/json")
                };

                var response = await client.SendAsync(request);

                if (!response.IsSuccessStatusCode)
                {
                    await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception ex)
            {
                // Catching every exception here means network errors, timeouts or missing settings
                // never reach the checkout page; only this log entry records them.
                await _logger.ErrorAsync("ZboziCz: Failed to call conversion api", ex);
            }
        }


    }
}
