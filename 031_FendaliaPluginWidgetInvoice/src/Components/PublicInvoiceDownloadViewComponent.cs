/*
 * Shows a customer-facing invoice download button on an order page. It first resolves the order id
 * from the widget data, then requires that the order exists and that an invoice entity is stored
 * for it. Any failed step returns empty content, which hides the widget. Because the button is
 * only rendered once an invoice is known to exist, the model always carries HasInvoice = true.
 */
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Services.Configuration;
using Nop.Services.Orders;
using Nop.Web.Framework.Components;
using Fendalia.Plugin.Widget.Invoice.Models;
using Fendalia.Plugin.Widget.Invoice.Services.Interfaces;

namespace Fendalia.Plugin.Widget.Invoice.Components;

public class PublicInvoiceDownloadViewComponent : NopViewComponent
{
    private readonly IInvoiceService _invoiceService;
    private readonly IOrderService _orderService;
    private readonly IStoreContext _storeContext;
    private readonly ISettingService _settingService;

    public PublicInvoiceDownloadViewComponent(
        IInvoiceService invoiceService,
        IOrderService orderService,
        IStoreContext storeContext,
        ISettingService settingService)
    {
        _invoiceService = invoiceService;
        _orderService = orderService;
        _storeContext = storeContext;
        _settingService = settingService;
    }

    public async Task<IViewComponentResult> InvokeAsync(string widgetZone, object additionalData)
    {
        // A zero result means the widget data had neither an int nor a parsable Id property.
        var orderId = ResolveOrderId(additionalData);
        if (orderId <= 0)
            return Content(string.Empty);

        // A valid-looking id can still point to a deleted or unknown order, so the order is
        // fetched and checked for null.
        var order = await _orderService.GetOrderByIdAsync(orderId);
        if (order is null)
            return Content(string.Empty);

        var store = await _storeContext.GetCurrentStoreAsync();
        var settings = await _settingService.LoadSettingAsync<InvoiceSettings>(store.Id);

        // The button only appears when an invoice record exists; no invoice is created from this
        // public path.
        var hasInvoice = await _invoiceService.HasInvoiceEntityForOrderAsync(orderId);
        if (!hasInvoice)
            return Content(string.Empty);

        var model = new InvoiceOrderButtonsModel
        {
            OrderId = orderId,
            HasInvoice = true
        };

        return View("~" + InvoiceDefaults.PluginPath + "/Views/Public/PublicOrderDetailInvoiceDownloadButton.cshtml", model);
    }

    private static int ResolveOrderId(object additionalData)
    {
        if (additionalData is int v) return v;

        var prop = additionalData?.GetType().GetProperty("Id");
        // If the type has no Id property, prop is null and the whole chain yields null.
        // int.TryParse then fails on null and the method returns 0 instead of throwing.
        return int.TryParse(prop?.GetValue(additionalData)?.ToString()!, out var id) ? id : 0;
    }
}
