using Fendalia.Plugin.Shipping.PPL.Infrastructure;
using Fendalia.Plugin.Shipping.PPL.Services.Interfaces;
using Microsoft.AspNetCore.Mvc;
using Nop.Web.Areas.Admin.Models.Orders;
using Nop.Web.Framework.Components;
using Nop.Web.Framework.Infrastructure;
using System.Threading.Tasks;

namespace Fendalia.Plugin.Shipping.PPL.Presentation.ViewComponents;

/// <summary>
/// Represents the view component to add custom buttons to admin order shipment page
/// </summary>
public class ShipmentButtonViewComponent : NopViewComponent
{
    /// <summary>
    /// Used to decide, per order, whether to show the print-label button.
    /// </summary>
    private readonly IPPLShippingOptionService _shippingOptionService;

    /// <summary>
    /// The service is supplied by dependency injection when the widget zone renders this component.
    /// </summary>
    public ShipmentButtonViewComponent(IPPLShippingOptionService shippingOptionService)
    {
        _shippingOptionService = shippingOptionService;
    }

    /// <summary>
    /// Invoke view component
    /// </summary>
    /// <param name="widgetZone">Widget zone name</param>
    /// <param name="additionalData">Additional data</param>
    /// <returns>View component result</returns>
    public async Task<IViewComponentResult> InvokeAsync(string widgetZone, object additionalData)
    {
        // Check if this is the correct widget zone for shipment details buttons
        if (widgetZone != AdminWidgetZones.OrderShipmentDetailsButtons)
            return Content("");

        // Get shipment model from additional data
        if (additionalData is not ShipmentModel shipment)
            return Content("");

        // Check if order is available via PPL pickup point
        if (await _shippingOptionService.IsPPLShippingMethodByOrderIdAsync(shipment.OrderId))
        {
            // The view path is built from PluginPath, so the view file has to live under that
            // plugin folder.
            return View("~" + PPLDefaults.PluginPath + "/Presentation/Views/Admin/Shipment/_PPLPrintLabelButton.cshtml", shipment);
        }

        return Content("");
    }
}
