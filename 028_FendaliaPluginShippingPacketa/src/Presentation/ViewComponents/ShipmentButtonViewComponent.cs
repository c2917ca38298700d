/*
 * Shows the Packeta print-label button on the admin order shipment details page, but only for
 * shipments whose order uses a Packeta shipping method. In every other case (a different widget
 * zone, additionalData that is not a ShipmentModel, or a non-Packeta order) it returns empty
 * content, so nothing appears.
 */
using Fendalia.Plugin.Shipping.Packeta.Infrastructure;
using Fendalia.Plugin.Shipping.Packeta.Services.Interfaces;
using Microsoft.AspNetCore.Mvc;
using Nop.Web.Areas.Admin.Models.Orders;
using Nop.Web.Framework.Components;
using Nop.Web.Framework.Infrastructure;

namespace Fendalia.Plugin.Shipping.Packeta.Presentation.ViewComponents;

public class ShipmentButtonViewComponent : NopViewComponent
{
    private readonly IPacketaShippingOptionService _shippingOptionService;

    public ShipmentButtonViewComponent(
        IPacketaShippingOptionService shippingOptionService
        )
    {
        _shippingOptionService = shippingOptionService;
    }

    public async Task<IViewComponentResult> InvokeAsync(string widgetZone, object additionalData)
    {
        if (widgetZone != AdminWidgetZones.OrderShipmentDetailsButtons)
            return Content("");

        var model = additionalData as ShipmentModel;
        if(model == null) return Content("");

        if(await _shippingOptionService.IsPacketaShippingMethodByOrderIdAsync(model.OrderId)) {
        
            // The view path is built by joining "~", PluginPath and the partial's location, and
            // the shipment model is passed straight to the button view.
            return View("~" + PacketaDefaults.PluginPath + "/Presentation/Views/Admin/Shipment/_PacketaPrintLabelButton.cshtml", model);
        }

        return Content("");
    }
}
