/*
 * Contract for Packeta shipment operations: status processing, recording shipment events,
 * cancellation, and testing REST and SOAP credentials. PacketaDeleteShipmentConsumer calls
 * CancelPacketaShipmentAsync only for records that hold a packet id.
 */
using Fendalia.Plugin.Shipping.Packeta.Domain;
using Fendalia.Plugin.Shipping.Packeta.Models;

namespace Fendalia.Plugin.Shipping.Packeta.Services;

public interface IPacketaShipmentService
{
    Task ProccessPacketaShipmentStatuses();
    Task AddPacketaShipmentEventAsync(int packetaShipmentId, int? nopShipmentId, string statusCode, string description, string location = "");
    Task AddPacketaShipmentEventAsync(PacketaShipmentEvent shipmentEvent);
    Task CancelPacketaShipmentAsync(PacketaShipment packetaShipmentToCancel);
    Task<TestConnectionResult> TestRestAsync(string apiKey, CancellationToken ct = default);
    Task<TestConnectionResult> TestSoapAsync(string soapUrl, string apiPassword);
}
