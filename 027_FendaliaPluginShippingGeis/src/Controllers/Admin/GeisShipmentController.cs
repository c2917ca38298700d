/*
 * Admin endpoints for one order's Geis shipment. One action returns a partial view with Geis
 * shipment settings for an order, and another passes the raw posted form to the admin service
 * keyed by order id. A third downloads the Geis label PDF, or redirects to nopCommerce's standard
 * packaging slip when the service asks for that fallback.
 */
using Microsoft.AspNetCore.Mvc;
using Nop.Web.Areas.Admin.Models.Orders;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;
using Microsoft.AspNetCore.Http;
using Fendalia.Plugin.Shipping.Geis.Interfaces;
using Nop.Web.Framework.Mvc.Filters;
using Nop.Core;

namespace Fendalia.Plugin.Shipping.Geis.Controllers.Admin;

[Area(AreaNames.ADMIN)]
[AuthorizeAdmin(false)]
public class GeisShipmentController : BasePluginController
{
    #region Fields

    private readonly IGeisShipmentAdminService _geisShipmentAdminService;

    #endregion
    #region Ctor

    public GeisShipmentController(IGeisShipmentAdminService geisShipmentAdminService)
    {
        _geisShipmentAdminService = geisShipmentAdminService;
    }
    #endregion
    #region Methods

    [HttpGet]
    public async Task<IActionResult> _ShipmentConfigurationGeis(int orderId)
    {
        var model = await _geisShipmentAdminService.PrepareAdminShipmentConfigurationAsync(orderId);
        // When the service returns no model, the response body is empty, so the hosting admin page
        // renders nothing for this order.
        if (model == null)
            return Content(null);

        return PartialView("~" + GeisDefaults.PluginPath + "/Views/Admin/Shipment/_GeisShipmentConfiguration.cshtml", model);
    }

    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> SaveGeisShipmentData(ShipmentModel model, IFormCollection form)
    {
        // The reply is always success true once the service call returns; an exception from the
        // service is not caught here.
        await _geisShipmentAdminService.SaveGeisShipmentDataAsync(model.OrderId, form);
        return Ok(new { success = true });
    }

    [HttpGet]
    public async Task<IActionResult> PrintLabel(int shipmentId)
    {
        var result = await _geisShipmentAdminService.GenerateLabelPdfAsync(shipmentId);
        // Fallback is checked before Success, so a result with fallback set redirects to the
        // standard packaging slip even if Success is false.
        if (result.FallbackToDefaultPackagingSlip)
        {
            return RedirectToAction(
                actionName: "PdfPackagingSlip",
                controllerName: "Order",
                routeValues: new { area = "Admin", shipmentId = shipmentId });
        }

        // Without a successful result and non-empty bytes the response is 404. For example,
        // shipmentId 42 with valid bytes downloads as Geis-label-42.pdf.
        if (!result.Success || result.LabelBytes == null || result.LabelBytes.Length == 0)
            return NotFound();

        return File(
            fileContents: result.LabelBytes,
            contentType: MimeTypes.ApplicationPdf,
            fileDownloadName: $"Geis-label-{shipmentId}.pdf");
    }

    #endregion
}
