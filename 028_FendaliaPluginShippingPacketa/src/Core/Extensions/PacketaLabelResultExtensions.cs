/*
 * Turns a label-generation result into an MVC response for one shipment. Either not-found status
 * gives a bare 404. Missing settings redirect to the admin Order controller's PdfPackagingSlip
 * action with the same shipment id. Success streams the PDF bytes, and every other status,
 * including any value added to the enum later, returns a plain-text error message.
 */
using Fendalia.Plugin.Shipping.Packeta.Core.Enums;
using Fendalia.Plugin.Shipping.Packeta.Presentation.Models;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;

namespace Fendalia.Plugin.Shipping.Packeta.Core.Extensions
{
    public static class PacketaLabelResultExtensions
    {
        public static IActionResult ToActionResult(
            this PacketaLabelResult result,
            Controller controller,
            int shipmentId)
        {
            switch (result.Status)
            {
                case PacketaLabelStatus.ShipmentNotFound:
                case PacketaLabelStatus.PacketaShipmentNotFound:
                    return controller.NotFound();

                case PacketaLabelStatus.MissingSettings:
                    return controller.RedirectToAction(
                        "PdfPackagingSlip",
                        "Order",
                        new { area = "Admin", shipmentId = shipmentId });

                // When FileName is null, the download name comes from the shipment id; for
                // example, shipmentId 42 gives "PacketaPackage_42.pdf".
                case PacketaLabelStatus.Ok:
                    return controller.File(
                        result.PdfBytes!,
                        MimeTypes.ApplicationPdf,
                        result.FileName ?? $"PacketaPackage_{shipmentId}.pdf");

                case PacketaLabelStatus.Error:
                default:
                    // A null ErrorMessage becomes an empty string, so the text then ends with a
                    // trailing space after "label".
                    var msg = $"Failed to generate packeta label {result.ErrorMessage ?? string.Empty}";
                    return controller.Content(msg);
            }
        }
    }
}
