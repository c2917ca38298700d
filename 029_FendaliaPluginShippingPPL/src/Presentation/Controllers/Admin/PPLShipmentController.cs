/*
 * Admin endpoints for a single PPL shipment, each delegating to the shipment admin service and
 * turning its result into an HTTP response. _ShipmentConfigurationPPL renders a partial view for
 * an order's shipment. SavePPLShipmentData passes the posted shipment model and the raw form
 * through for saving. PrintLabel streams a generated PDF label.
 */
using System.Threading.Tasks;
using Fendalia.Plugin.Shipping.PPL.Infrastructure;
using Fendalia.Plugin.Shipping.PPL.Services.Interfaces;
using Fendalia.Plugin.Shipping.PPL.Presentation.Models;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Services.Customers;
using Nop.Services.Logging;
using Nop.Web.Areas.Admin.Models.Orders;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;

namespace Fendalia.Plugin.Shipping.PPL.Presentation.Controllers.Admin;

[AutoValidateAntiforgeryToken]
[AuthorizeAdmin]
[Area(AreaNames.ADMIN)]
public class PPLShipmentController : BasePluginController
{
    private readonly IPPLShipmentAdminService _pplShipmentAdminService;

    public PPLShipmentController(IPPLShipmentAdminService pplShipmentAdminService)
    {
        _pplShipmentAdminService = pplShipmentAdminService;
    }

    [HttpGet]
    public async Task<IActionResult> _ShipmentConfigurationPPL(int orderId)
    {
        var result = await _pplShipmentAdminService.PrepareShipmentConfigurationAsync(orderId);
        if (!result.IsPplOrder)
        {
            // Orders not shipped with PPL get an empty body, so nothing is rendered for them, as
            // opposed to the visible message for a PPL order whose shipment is missing.
            return Content(null);
        }

        if (!result.ShipmentFound || result.Model is null)
            return Content("PPL shipment not found");

        return PartialView(
            $"~{PPLDefaults.PluginPath}/Presentation/Views/Admin/Shipment/_PPLShipmentConfiguration.cshtml",
            result.Model);
    }

    [HttpPost]
    public async Task<IActionResult> SavePPLShipmentData(ShipmentModel model, IFormCollection form)
    {
        await _pplShipmentAdminService.SaveAdminShipmentDataAsync(model, form);
        // Success is reported whenever the service returns; an exception thrown by it is not
        // caught here.
        return Ok(new { success = true });
    }

    [HttpGet]
    public async Task<IActionResult> PrintLabel(int shipmentId)
    {
        var result = await _pplShipmentAdminService.GenerateLabelPdfAsync(shipmentId);
        // Without plugin configuration the admin is redirected to the store's standard
        // packaging-slip PDF for the same shipment instead of getting an error.
        if (result.MissingConfiguration)
            return RedirectToAction("PdfPackagingSlip", "Order", new { area = "Admin", shipmentId });

        if (!result.Success || result.LabelBytes is null)
            return NotFound();

        // For example, shipment 42 downloads as PPL-label-42.pdf.
        return File(result.LabelBytes, MimeTypes.ApplicationPdf, $"PPL-label-{shipmentId}.pdf");
    }
}
