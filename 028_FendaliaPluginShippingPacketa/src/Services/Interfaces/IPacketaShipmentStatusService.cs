using Fendalia.Plugin.Shipping.Packeta.Core.Domain;

namespace Fendalia.Plugin.Shipping.Packeta.Services.Interfaces;
/// <summary>
/// Keeps local shipment state in step with carrier tracking and records status changes as events.
/// </summary>
public interface IPacketaShipmentStatusService
{
    /// <summary>
    /// Process all packeta shipments. Get shipment status from packeta and set it to nop. If status has changed, store shipment event.
    /// </summary>
    Task ProccessPacketaShipmentStatuses();
    /// <summary>
    /// Add PacketaShipmentEvent objects to database
    /// </summary>
    /// <param name="CarrierShipmentId"></param>
    /// <param name="nopShipmentId"></param>
    /// <param name="statusCode"></param>
    /// <param name="description"></param>
    /// <param name="location"></param>
    /// <returns></returns>
    Task AddPacketaShipmentEventAsync(int CarrierShipmentId, int? nopShipmentId, string statusCode, string description, string location = "");

    /// <summary>
    /// Add PacketaShipmentEvent object to database
    /// </summary>
    /// <param name="shipmentEvent"></param>
    /// <returns></returns>
    Task AddPacketaShipmentEventAsync(PacketaShipmentEvent shipmentEvent);
}
