/*
 * Serves the admin order pages for DPD shipments. The GET endpoint renders a partial view with the
 * DPD shipment form for an order. The POST endpoint saves the submitted form fields through the
 * admin service. PrintLabel returns the generated DPD label PDF, or redirects to nopCommerce's
 * standard packaging slip when the service asks for that.
 */
using Fendalia.Plugin.Shipping.DPD.Infrastructure;
using Fendalia.Plugin.Shipping.DPD.Presentation.Models;
using Fendalia.Plugin.Shipping.DPD.Services.Interfaces;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Web.Areas.Admin.Models.Orders;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;

namespace Fendalia.Plugin.Shipping.DPD.Presentation.Controllers.Admin;

[AuthorizeAdmin(false)]
[Area("Admin")]
public class DPDShipmentController : BasePluginController
{
    private readonly IDPDShipmentAdminService _dpdShipmentAdminService;

    public DPDShipmentController(IDPDShipmentAdminService dpdShipmentAdminService)
    {
        _dpdShipmentAdminService = dpdShipmentAdminService;
    }

    [HttpGet]
    public async Task<IActionResult> _ShipmentConfigurationDPD(int orderId)
    {
        try
        {
            DPDShipmentModel model = await _dpdShipmentAdminService.PrepareAdminShipmentConfigurationAsync(orderId);
            if (model == null)
            {
                // An empty response lets the hosting order page show nothing when the service
                // produces no model for this order.
                return Content(null);
            }

            return PartialView("~" + DPDDefaults.PluginPath + "/Presentation/Views/Admin/Shipment/_DPDShipmentConfiguration.cshtml", model);
        }
        catch (NopException ex)
        {
            // A NopException message is sent as plain content in place of the partial view.
            return Content(ex.Message);
        }
    }

    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> SaveDpdShipmentData(ShipmentModel model, IFormCollection form)
    {
        try
        {
            await _dpdShipmentAdminService.SaveDpdShipmentDataAsync(model.OrderId, form);
            return Ok(new { success = true });
        }
        catch (NopException ex)
        {
            // Both NopException and any other exception become a 400 response carrying the message
            // text.
            return BadRequest(ex.Message);
        }
        catch (Exception ex)
        {
            return BadRequest(ex.Message);
        }
    }

    [HttpGet]
    public async Task<IActionResult> PrintLabel(int shipmentId)
    {
        Api.DTO.PrintLabelResult result = await _dpdShipmentAdminService.GenerateLabelPdfAsync(shipmentId);

        // The fallback is checked before Success, so a fallback result redirects no matter what
        // its other fields hold.
        if (result.FallbackToDefaultPackagingSlip)
        {
            return RedirectToAction("PdfPackagingSlip", "Order", new { area = "Admin", shipmentId });
        }

        // A failed result, or a missing or zero-length byte array, gives 404 rather than an empty
        // PDF.
        if (!result.Success || result.LabelBytes == null || result.LabelBytes.Length == 0)
        {
            return NotFound();
        }

        // For example, shipmentId 42 downloads as dpd-label-42.pdf.
        return File(result.LabelBytes, MimeTypes.ApplicationPdf, $"dpd-label-{shipmentId}.pdf");
    }
}
