namespace Fendalia.Plugin.Widget.Invoice.Presentation.ViewComponents;
#region Using Directives

using Fendalia.Plugin.Widget.Invoice.Infrastructure;
using Fendalia.Plugin.Widget.Invoice.Infrastructure.Settings;
using Fendalia.Plugin.Widget.Invoice.Presentation.Models;
using Fendalia.Plugin.Widget.Invoice.Services.Interfaces;

using Microsoft.AspNetCore.Mvc;

using global::Nop.Core;
using global::Nop.Services.Configuration;
using global::Nop.Services.Orders;
using global::Nop.Web.Framework.Components;

using System.Threading.Tasks;

#endregion

/// <summary>
/// Renders the public invoice download button on the storefront order details page.
/// </summary>
public class PublicInvoiceDownloadViewComponent : NopViewComponent
{
    #region Fields

    private readonly IInvoiceService _invoiceService;
    private readonly IOrderService _orderService;
    private readonly IStoreContext _storeContext;
    private readonly ISettingService _settingService;

    #endregion

    #region Ctor

    /// <summary>
    /// Initializes a new instance of the <see cref="PublicInvoiceDownloadViewComponent"/> class.
    /// </summary>
    /// <param name="invoiceService">Invoice service.</param>
    /// <param name="orderService">Order service.</param>
    /// <param name="storeContext">Store context.</param>
    /// <param name="settingService">Setting service.</param>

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

    #endregion

    #region Invoke

    /// <summary>
    /// Renders the public invoice download button for an order detail page.
    /// </summary>
    /// <param name="widgetZone">Widget zone name.</param>
    /// <param name="additionalData">Widget additional data containing the order identifier.</param>
    /// <returns>The rendered download button view or empty content when download is unavailable.</returns>
    public async Task<IViewComponentResult> InvokeAsync(string widgetZone, object additionalData)
    {
        // Unlike the admin component, no permission check is made here, and the result depends
        // only on the order and the invoice lookup.
        var orderId = ResolveOrderId(additionalData);
        if (orderId <= 0)
            return Content(string.Empty);

        // An identifier that names no order renders nothing, before any settings or invoice
        // lookup.
        var order = await _orderService.GetOrderByIdAsync(orderId);
        if (order == null)
            return Content(string.Empty);

        var store = await _storeContext.GetCurrentStoreAsync();
        // The loaded settings do not affect the result, so the button shows whether or not manual
        // creation is allowed.
        var settings = await _settingService.LoadSettingAsync<InvoiceSettings>(store.Id);

        // Only an existing invoice entity shows the button. No invoice is created from this
        // storefront path.
        var hasInvoice = await _invoiceService.HasInvoiceEntityForOrderAsync(orderId);
        if (!hasInvoice)
            return Content(string.Empty);

        // HasInvoice is always true here because every case without an invoice has already
        // returned.
        var model = new InvoiceOrderButtonsModel
        {
            OrderId = orderId,
            HasInvoice = true
        };

        return View($"~{InvoiceDefaults.PluginPath}/Presentation/Views/Public/PublicOrderDetailInvoiceDownloadButton.cshtml", model);
    }

    #endregion

    #region Private

    /// <summary>
    /// Same resolution as the admin component: a raw int is used directly. Otherwise the Id
    /// property's string form must parse as an int, and a null argument, a missing property or an
    /// unparsable value gives 0.
    /// </summary>
    private static int ResolveOrderId(object additionalData)
    {
        if (additionalData is int id)
            return id;

        var prop = additionalData?.GetType().GetProperty("Id");
        var raw = prop?.GetValue(additionalData)?.ToString();

        return int.TryParse(raw, out var parsed) ? parsed : 0;
    }

    #endregion
}
