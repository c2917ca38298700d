/*
 * Checkout-completed widget. It finds the finished order by the id in the CheckoutCompletedModel
 * and loads the current store's feed settings. It then passes the order to ZboziCzConversionSender
 * before building a conversion model from the order id, total, payment status and the configured
 * establishment ID.
 */
using Fendalia.Plugin.Misc.ZboziCzXMLFeed.Models;
using Fendalia.Plugin.Misc.ZboziCzXMLFeed.Services;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Orders;
using Nop.Web.Models.Checkout;
using Nop.Web.Framework.Components;

namespace Fendalia.Plugin.Misc.ZboziCzXMLFeed.Components;

public class ZboziCzConversionViewComponent : NopViewComponent
{
    private readonly IOrderService _orderService;
    private readonly ZboziCzConversionSender _conversionSender;
    private readonly ISettingService _settingService;
    private readonly IStoreContext _storeContext;

    public ZboziCzConversionViewComponent(
        IOrderService orderService,
        ZboziCzConversionSender conversionSender,
        ISettingService settingService,
        IStoreContext storeContext)
    {
        _orderService = orderService;
        _conversionSender = conversionSender;
        _settingService = settingService;
        _storeContext = storeContext;
    }

    public async Task<IViewComponentResult> InvokeAsync(string widgetZone, CheckoutCompletedModel additionalData)
    {
        // The null-conditional check means a missing payload ends with empty content instead of
        // throwing.
        if (additionalData?.OrderId == null)
        {
            return Content("");
        }

        // An id that matches no order returns a short Czech text message, and nothing is sent.
        var order = await _orderService.GetOrderByIdAsync(additionalData.OrderId);
        if (order == null)
        {
            return Content("Objednávka nenalezena");
        }

        var store = await _storeContext.GetCurrentStoreAsync();
        // EstablishmentID is taken from the current store's settings, since settings are kept per
        // store.
        var settings = await _settingService.LoadSettingAsync<ZboziCzXMLFeedSettings>(store.Id);

        // Odeslat konverzi
        await _conversionSender.SendAsync(order);

        var model = new ZboziCzConversionModel
        {
            OrderId = order.Id,
            Total = order.OrderTotal,
            PaymentStatus = order.PaymentStatus.ToString(),
            ZboziId = settings.EstablishmentID
        };

        return null;
    }
}
