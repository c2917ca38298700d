/*
 * Puts the Geis print-label button into the admin shipment details button zone. It renders the
 * partial view only when the zone is that zone, the widget payload is a ShipmentModel, and the
 * option service reports the shipment's order as shipped by a Geis method. In every other case it
 * returns empty content, so the zone shows nothing from this component.
 */
using Fendalia.Plugin.Shipping.Geis.Interfaces;
using Microsoft.AspNetCore.Mvc;
using Nop.Web.Areas.Admin.Models.Orders;
using Nop.Web.Framework.Components;
using Nop.Web.Framework.Infrastructure;

namespace Fendalia.Plugin.Shipping.Geis.Components;

/// <summary>
/// Adds the print-label button to the admin shipment details of orders shipped by Geis.
/// </summary>
public class ShipmentButtonViewComponent : NopViewComponent
{
    private readonly IGeisShippingOptionService _shippingOptionService;

    public ShipmentButtonViewComponent(IGeisShippingOptionService shippingOptionService)
    {
        _shippingOptionService = shippingOptionService;
    }

    public async Task<IViewComponentResult> InvokeAsync(string widgetZone, object additionalData)
    {
        // The component can be invoked for other zones too, so it filters on the zone first; empty
        // content adds nothing to the page.
        if (widgetZone != AdminWidgetZones.OrderShipmentDetailsButtons)
            return Content("");

        if (additionalData is not ShipmentModel shipment)
            return Content("");

        // The check goes through the order, because the shipping method is stored on the order and
        // not on the shipment. The view receives the whole shipment model.
        if (await _shippingOptionService.IsGeisShippingMethodByOrderIdAsync(shipment.OrderId))
            return View("~" + GeisDefaults.PluginPath + "/Views/Admin/Shipment/_GeisPrintLabelButton.cshtml", shipment);

        return Content("");
    }
}
