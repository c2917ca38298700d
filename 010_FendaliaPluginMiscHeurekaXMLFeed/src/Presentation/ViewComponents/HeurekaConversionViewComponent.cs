/*
 * Renders Heureka conversion tracking snippets in two public widget zones when the store's
 * settings enable it. On the product details page after the breadcrumb, it passes a model that
 * only carries Enabled set to true. On the checkout-completed page, it reads the order id from the
 * route, loads the order, its items and their products. It then builds an order model with the
 * public key, order number, currency, total and one line per item. Every other zone, a disabled
 * setting, or a missing or unparsable order gives empty content.
 */
using Fendalia.Plugin.Misc.HeurekaXMLFeed.Presentation.Models;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Services.Catalog;
using Nop.Services.Configuration;
using Nop.Services.Orders;
using Nop.Web.Framework.Components;
using Nop.Web.Framework.Infrastructure;

namespace Fendalia.Plugin.Misc.HeurekaXMLFeed.Presentation.ViewComponents
{
    public class HeurekaConversionViewComponent : NopViewComponent
    {
        private readonly IStoreContext _storeContext;
        private readonly ISettingService _settingService;
        private readonly IOrderService _orderService;
        private readonly IProductService _productService;

        public HeurekaConversionViewComponent(
            IStoreContext storeContext,
            ISettingService settingService,
            IOrderService orderService,
            IProductService productService)
        {
            _storeContext = storeContext;
            _settingService = settingService;
            _orderService = orderService;
            _productService = productService;
        }

        public async Task<IViewComponentResult> InvokeAsync(string widgetZone, object additionalData)
        {
            var store = await _storeContext.GetCurrentStoreAsync();
            var settings = await _settingService.LoadSettingAsync<HeurekaXMLFeedSettings>(store.Id);
            // The setting check runs first, so with tracking off no zone renders anything and no
            // order is loaded.
            if (!settings.EnableHeurekaConversionTracking)
                return Content(string.Empty);

            if (widgetZone == PublicWidgetZones.ProductDetailsAfterBreadcrumb)
            {
                var productModel = new HeurekaConversionProductDetailModel
                {
                    Enabled = true
                };

                return View("~/Plugins/Fendalia.Plugin.Misc.HeurekaXMLFeed/Presentation/Views/HeurekaConversionProductDetail.cshtml", productModel);
            }

            if (widgetZone == PublicWidgetZones.CheckoutCompletedBottom)
            {
                // The order id comes from route values only; a missing value gives null, TryParse
                // fails, and the page gets empty content.
                var orderIdString = HttpContext.Request.RouteValues["orderId"]?.ToString();
                if (!int.TryParse(orderIdString, out var orderId))
                {
                    return Content(string.Empty);
                }

                var order = await _orderService.GetOrderByIdAsync(orderId);
                if (order == null)
                {
                    return Content(string.Empty);
                }

                var orderItems = await _orderService.GetOrderItemsAsync(order.Id);
                // All products are fetched in one call by their ids and then matched to items in
                // memory below.
                var products = await _productService.GetProductsByIdsAsync(orderItems.Select(x => x.ProductId).ToArray());

                var model = new HeurekaConversionOrderModel
                {
                    ApiKey = settings.HeurekaPublicKey,
                    OrderNumber = order.CustomOrderNumber,
                    CurrencyCode = order.CustomerCurrencyCode,
                    OrderTotal = order.OrderTotal
                };

                foreach (var item in orderItems)
                {
                    // A product missing from the lookup leaves the line with an empty name instead
                    // of failing, and two order lines for the same product yield two model lines.
                    var product = products.FirstOrDefault(p => p.Id == item.ProductId);
                    model.Products.Add(new HeurekaConversionOrderItemModel
                    {
                        ProductId = item.ProductId,
                        ProductName = product?.Name ?? string.Empty,
                        UnitPriceInclTax = item.UnitPriceInclTax,
                        Quantity = item.Quantity
                    });
                }

                return View("~/Plugins/Fendalia.Plugin.Misc.HeurekaXMLFeed/Presentation/Views/HeurekaConversion.cshtml", model);
            }

            return Content(string.Empty);
        }
    }
}
