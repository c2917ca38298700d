using Fendalia.Plugin.Shipping.Packeta.Core.Domain;
using Fendalia.Plugin.Shipping.Packeta.Presentation.Models;
using Microsoft.AspNetCore.Http;
using Nop.Core.Domain.Shipping;
using Nop.Web.Areas.Admin.Models.Orders;

namespace Fendalia.Plugin.Shipping.Packeta.Services.Interfaces
{
    /// <summary>
    /// Admin-side shipment work: cancelling, connection tests, review models, saving form data and
    /// labels.
    /// </summary>
    public interface IPacketaShipmentAdminService
    {
        /// <summary>
        /// Cancel packeta shipment in packeta system
        /// </summary>
        /// <param name="packetaShipmentToCancel"></param>
        /// <returns></returns>
        Task CancelPacketaShipmentAsync(PacketaShipment packetaShipmentToCancel);

        /// <summary>
        /// Test connection for SOAP API
        /// </summary>
        /// <param name="soapUrl"></param>
        /// <param name="apiPassword"></param>
        /// <returns></returns>
        Task<TestConnectionResult> TestSoapAsync(string soapUrl, string apiPassword);
        /// <summary>
        /// Test connection for REST API
        /// </summary>
        /// <param name="apiKey"></param>
        /// <param name="ct"></param>
        /// <returns></returns>
        Task<TestConnectionResult> TestRestAsync(string apiKey, CancellationToken ct = default);

        /// <summary>
        /// Prepare model for packeta shipment review details control
        /// </summary>
        /// <param name="orderId"></param>
        /// <returns></returns>
        Task<PacketaShipmentModel> PrepareShipmentConfigurationModelAsync(int orderId);

        /// <summary>
        /// Save packeta shipment data after admin completes form on order detail page
        /// </summary>
        /// <param name="model"></param>
        /// <param name="form"></param>
        /// <returns></returns>
        Task SavePacketaShipmentDataAsync(ShipmentModel model, IFormCollection form);

        /// <summary>
        /// Generates Packeta label teplate by shipmentId.
        /// </summary>
        /// <param name="shipmentId"></param>
        /// <returns>PacketaLabelResult object. Success field indicates whether label was generated.</returns>
        Task<PacketaLabelResult> GenerateLabelAsync(int shipmentId);

        /// <summary>
        /// Generates Packeta label templates for given packet IDs.
        /// </summary>
        /// <param name="packetIds"></param>
        /// <returns>PacketaLabelResult object. Success field indicates whether label was generated.</returns>
        Task<PacketaLabelResult> GenerateLabelsByPacketIdsAsync(IList<string> packetIds);
        
    }
}
