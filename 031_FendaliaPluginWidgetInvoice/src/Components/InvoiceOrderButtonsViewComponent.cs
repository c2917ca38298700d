/*
 * Shows the admin order-page invoice buttons. It renders them only when the user may view orders,
 * the widget data yields a positive order id, and the current store's invoice settings allow
 * manual creation. In every other case it returns empty content, so the widget zone stays blank.
 * When it does render, it looks up whether an invoice already exists for the order. That yes-or-no
 * answer is passed to the admin view, which decides between offering creation and offering a
 * download.
 */
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Services.Localization;
using Nop.Services.Security;
using Nop.Web.Framework.Components;
using Nop.Services.Configuration;
using Fendalia.Plugin.Widget.Invoice.Models;
using Fendalia.Plugin.Widget.Invoice.Services.Interfaces;

namespace Fendalia.Plugin.Widget.Invoice.Components;

public class InvoiceOrderButtonsViewComponent : NopViewComponent
{
    private readonly IInvoiceService _invoiceService;
    private readonly IPermissionService _permissionService;
    private readonly ILocalizationService _localizationService;
    private readonly ISettingService _settingService;
    private readonly IStoreContext _storeContext;

    public InvoiceOrderButtonsViewComponent(
        IInvoiceService invoiceService,
        IPermissionService permissionService,
        ILocalizationService localizationService,
        ISettingService settingService,
        IStoreContext storeContext)
    {
        _invoiceService = invoiceService;
        _permissionService = permissionService;
        _localizationService = localizationService;
        _settingService = settingService;
        _storeContext = storeContext;
    }

    public async Task<IViewComponentResult> InvokeAsync(string widgetZone, object additionalData)
    {
        // Oprávnění pro viditelnost komponenty – zobrazení objednávek
        if (!await _permissionService.AuthorizeAsync(StandardPermission.Orders.ORDERS_VIEW))
            return Content(string.Empty);

        // The widget host may pass either a bare order id or a model object, so the id is
        // extracted by ResolveOrderId rather than cast directly.
        var orderId = ResolveOrderId(additionalData);
        // ResolveOrderId returns 0 when it cannot find a usable id, so this single check also
        // covers null or unrecognised widget data.
        if (orderId <= 0)
            return Content(string.Empty);

        var store = await _storeContext.GetCurrentStoreAsync();
        // Settings are loaded for the current store, so one store can allow manual creation while
        // another hides the buttons.
        var settings = await _settingService.LoadSettingAsync<InvoiceSettings>(store.Id);

        // Schovat, pokud není povoleno manuální vytvoření
        if(!settings.AllowManualCreation)
            return Content(string.Empty);

        var invoice = await _invoiceService.GetByOrderIdAsync(orderId);

        // HasInvoice is the only flag the view gets; it is true as soon as any invoice row exists
        // for the order.
        var model = new InvoiceOrderButtonsModel
        {
            OrderId = orderId,
            HasInvoice = invoice != null
        };

        return View("~" + InvoiceDefaults.PluginPath + "/Views/Admin/InvoiceOrderButtons.cshtml", model);
    }

    /// <summary>
    /// Accepts an int directly; otherwise it reads a public property named Id by reflection and
    /// parses its string form. For example, a model with Id = 42 gives "42" and then 42. A null
    /// argument, a missing property or an unparsable value all give 0.
    /// </summary>
    private static int ResolveOrderId(object additionalData)
    {
        if (additionalData is int v) return v;

        // Pokus o reflexi: OrderModel má vlastnost Id
        var prop = additionalData?.GetType().GetProperty("Id");
        if (prop is not null && int.TryParse(prop.GetValue(additionalData)?.ToString(), out var id))
            return id;

        return 0;
    }
}
