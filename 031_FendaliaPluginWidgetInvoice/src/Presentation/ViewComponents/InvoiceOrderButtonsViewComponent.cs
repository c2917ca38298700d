namespace Fendalia.Plugin.Widget.Invoice.Presentation.ViewComponents;
#region Using Directives

using Fendalia.Plugin.Widget.Invoice.Infrastructure;
using Fendalia.Plugin.Widget.Invoice.Infrastructure.Settings;
using Fendalia.Plugin.Widget.Invoice.Presentation.Models;
using Fendalia.Plugin.Widget.Invoice.Services.Interfaces;

using Microsoft.AspNetCore.Mvc;

using global::Nop.Core;
using global::Nop.Services.Configuration;
using global::Nop.Services.Security;
using global::Nop.Web.Framework.Components;

using System.Threading.Tasks;

#endregion

/// <summary>
/// Renders invoice creation, download, and deletion buttons within order widget zones.
/// </summary>
public class InvoiceOrderButtonsViewComponent : NopViewComponent
{
    #region Fields

    private readonly IInvoiceService _invoiceService;
    private readonly IPermissionService _permissionService;
    private readonly ISettingService _settingService;
    private readonly IStoreContext _storeContext;

    #endregion

    #region Ctor

    /// <summary>
    /// Initializes a new instance of the <see cref="InvoiceOrderButtonsViewComponent"/> class.
    /// </summary>
    /// <param name="invoiceService">Invoice service.</param>
    /// <param name="permissionService">Permission service.</param>
    /// <param name="settingService">Setting service.</param>
    /// <param name="storeContext">Store context.</param>
    public InvoiceOrderButtonsViewComponent(
        IInvoiceService invoiceService,
        IPermissionService permissionService,
        ISettingService settingService,
        IStoreContext storeContext)
    {
        this._invoiceService = invoiceService;
        this._permissionService = permissionService;
        this._settingService = settingService;
        this._storeContext = storeContext;
    }

    #endregion

    #region Invoke

    /// <summary>
    /// Renders the invoice buttons for an order detail page.
    /// </summary>
    /// <param name="widgetZone">Widget zone name.</param>
    /// <param name="additionalData">Widget additional data containing the order identifier.</param>
    /// <returns>The rendered invoice button view or empty content when invoice actions are unavailable.</returns>
    public async Task<IViewComponentResult> InvokeAsync(string widgetZone, object additionalData)
    {
        // Checked before any settings or invoice lookup, so users without order view permission
        // get empty output without extra database work.
        if (!await this._permissionService.AuthorizeAsync(StandardPermission.Orders.ORDERS_VIEW))
            return Content(string.Empty);

        // A missing or unparsable identifier resolves to 0 and is rejected together with negative
        // values.
        var orderId = ResolveOrderId(additionalData);
        if (orderId <= 0)
            return Content(string.Empty);

        var store = await this._storeContext.GetCurrentStoreAsync();
        // Settings are per store, so manual creation can be turned off for the current store only.
        var settings = await this._settingService.LoadSettingAsync<InvoiceSettings>(store.Id);
        // When manual creation is disabled, no buttons render at all, including download and
        // delete for an existing invoice.
        if (!settings.AllowManualCreation)
            return Content(string.Empty);

        // The model only records whether an invoice exists, which the view uses to choose which
        // buttons to show.
        var entity = await this._invoiceService.GetByOrderIdAsync(orderId);

        var model = new InvoiceOrderButtonsModel
        {
            OrderId = orderId,
            HasInvoice = entity != null
        };

        return View($"~{InvoiceDefaults.PluginPath}/Presentation/Views/Admin/InvoiceOrderButtons.cshtml", model);
    }

    #endregion

    #region Private

    /// <summary>
    /// Accepts either a raw int or any object with an Id property whose value's string form parses
    /// as an int, for example "42" gives 42. Anything else, including null, gives 0.
    /// </summary>
    private static int ResolveOrderId(object additionalData)
    {
        if (additionalData is int id)
            return id;

        var prop = additionalData?.GetType().GetProperty("Id");
        if (prop != null && int.TryParse(prop.GetValue(additionalData)?.ToString(), out var parsedId))
            return parsedId;

        return 0;
    }

    #endregion
}
