/*
 * Renders a Packeta print-label button into the admin shipment-details button zone, but only when
 * the shipment's order uses a Packeta shipping method. Any other widget zone, payload type or
 * order gives empty content.
 */
using Fendalia.Plugin.Shipping.Packeta.Services;
using Microsoft.AspNetCore.Mvc;
using Nop.Web.Areas.Admin.Models.Orders;
using Nop.Web.Framework.Components;
using Nop.Web.Framework.Infrastructure;
namespace Fendalia.Plugin.Shipping.Packeta.Components;

public class ShipmentButtonViewComponent : NopViewComponent
{
    private readonly IPacketaShippingOptionService _shippingOptionService;
    public ShipmentButtonViewComponent(IPacketaShippingOptionService shippingOptionService)
    {
        _shippingOptionService = shippingOptionService;
    }
    public async Task<IViewComponentResult> InvokeAsync(string widgetZone, object? additionalData)
    {
        if (widgetZone != AdminWidgetZones.OrderShipmentDetailsButtons)
        {
            return Content("");
        }
        // The zone passes the shipment model as additionalData; any other type casts to null and
        // renders nothing.
        var shipment = additionalData as ShipmentModel;
        if (shipment is null)
        {
            return Content("");
        }

        if (await _shippingOptionService.IsPacketaShippingMethodByOrderIdAsync(shipment.OrderId))
        {
            return View("~" + PacketaDefaults.PluginPath + $"/Views/Admin/Shipment/_PacketaPrintLabelButton.cshtml", shipment);
        }

        return Content("");
    }
}
