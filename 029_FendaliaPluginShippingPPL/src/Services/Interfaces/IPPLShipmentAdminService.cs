using Fendalia.Plugin.Shipping.PPL.Presentation.Models;
using Microsoft.AspNetCore.Http;
using Nop.Core.Domain.Common;
using Nop.Web.Areas.Admin.Models.Orders;

namespace Fendalia.Plugin.Shipping.PPL.Services.Interfaces;

/// <summary>
/// Admin contract for configuring a shipment on a nop order and printing its labels.
/// </summary>
public interface IPPLShipmentAdminService
{
    /// <summary>
    /// Returns a nop Address entity, not a plugin model.
    /// </summary>
    Task<Address> GetNopDefaultSenderAddressAsync();

    /// <summary>
    /// Prepares model for "Configure PPL shipment" admin page based on OrderId.
    /// </summary>
    Task<PPLShipmentConfigurationResult> PrepareShipmentConfigurationAsync(int orderId);

    /// <summary>
    /// Saves admin "Configure PPL shipment" data (insertion template + parcels items)
    /// to nop shipping data structures (Shipment + ShipmentItem), not to plugin tables.
    /// </summary>
    Task SaveAdminShipmentDataAsync(ShipmentModel model, IFormCollection form);

    /// <summary>
    /// Generates a PDF containing PPL label(s) for the given nop Shipment.
    /// </summary>
    Task<PPLLabelResult> GenerateLabelPdfAsync(int shipmentId);
}
