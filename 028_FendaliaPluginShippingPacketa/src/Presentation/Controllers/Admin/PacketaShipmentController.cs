/*
 * Admin endpoints for the Packeta part of an order's shipment screen: one renders a configuration
 * partial for an order, one saves posted shipment data, and one returns a shipping label for a
 * shipment. The shipping option service decides whether an order uses Packeta at all, and all
 * other work is handed to the shipment admin service.
 */
using Fendalia.Plugin.Shipping.Packeta.Core.Extensions;
using Fendalia.Plugin.Shipping.Packeta.Infrastructure;
using Fendalia.Plugin.Shipping.Packeta.Services.Interfaces;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;

namespace Fendalia.Plugin.Shipping.Packeta.Presentation.Controllers.Admin;

[AuthorizeAdmin]
[Area(AreaNames.ADMIN)]
[AutoValidateAntiforgeryToken]
public class PacketaShipmentController : BasePluginController
{
    private readonly IPacketaShippingOptionService _packetaShippingOptionService;
    private readonly IPacketaShipmentAdminService _packetaShipmentAdminService;

    public PacketaShipmentController(
        IPacketaShippingOptionService packetaShippingOptionService,
        IPacketaShipmentAdminService packetaShipmentAdminService)
    {
        _packetaShippingOptionService = packetaShippingOptionService;
        _packetaShipmentAdminService = packetaShipmentAdminService;
    }

    [HttpGet]
    public async Task<IActionResult> _ShipmentConfigurationPacketa(int orderId)
    {
        // An order not shipped via Packeta gets an empty content response instead of the partial,
        // so nothing is rendered for it.
        if (!await _packetaShippingOptionService.IsPacketaShippingMethodByOrderIdAsync(orderId))
        {
            return Content(null);
        }

        var model = await _packetaShipmentAdminService.PrepareShipmentConfigurationModelAsync(orderId);
        // A null model means the order uses Packeta but no shipment data could be prepared, so
        // plain text is returned instead of the view.
        if (model is null)
        {
            return Content("Packeta shipment was not found");
        }

        return PartialView("~" + PacketaDefaults.PluginPath + "/Presentation/Views/Admin/Shipment/_PacketaShipmentConfiguration.cshtml", model);
    }

    [HttpPost]
    public async Task<IActionResult> SavePacketaShipmentData(global::Nop.Web.Areas.Admin.Models.Orders.ShipmentModel model, IFormCollection form)
    {
        // The raw form is passed along with the bound model, which gives the service every posted
        // field. The success flag is fixed, and an exception from the service is not caught here.
        await _packetaShipmentAdminService.SavePacketaShipmentDataAsync(model, form);
        return Ok(new
        {
            success = true
        });
    }

    [HttpGet]
    public async Task<IActionResult> PrintLabel(int shipmentId)
    {
        var labelResult = await _packetaShipmentAdminService.GenerateLabelAsync(shipmentId);
        // The extension turns the label result into the HTTP response and receives the shipment id
        // as well.
        return labelResult.ToActionResult(this, shipmentId);
    }
}
