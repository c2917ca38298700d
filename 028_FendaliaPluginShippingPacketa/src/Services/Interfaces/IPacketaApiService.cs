/*
 * Calls toward the Packeta service: submit a shop shipment, and create a courier pickup or cancel
 * one by its ID.
 */
using Fendalia.Plugin.Shipping.Packeta.Api.Models;
using Nop.Core.Domain.Shipping;

namespace Fendalia.Plugin.Shipping.Packeta.Services.Interfaces;

public interface IPacketaApiService
{
    Task CreateShipmentAsync(Shipment shipment);
    Task<PacketaCourierPickupResult> CreateCourierPickupAsync(PacketaCreateCourierPickupRequest req);
    Task<PacketaCourierPickupCancelResult> CancelCourierPickupAsync(string pickupId);
}
