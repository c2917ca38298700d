/*
 * Cancels the linked Packeta shipment when a nopCommerce shipment is deleted. Three checks run in
 * order: the deleted entity is present, its order uses a Packeta shipping method, and a
 * PacketaShipment row with that shipment id has a packet id. Cancellation runs only when all three
 * hold; otherwise the handler returns quietly.
 */
using Fendalia.Plugin.Shipping.Packeta.Services;
using Nop.Core.Domain.Shipping;
using Fendalia.Plugin.Shipping.Packeta.Domain;
using Nop.Data;
using Nop.Services.Events;
using Nop.Core.Events;

namespace Fendalia.Plugin.Shipping.Packeta.Consumers;

public class PacketaDeleteShipmentConsumer : IConsumer<EntityDeletedEvent<Shipment>>
{
    private readonly IRepository<PacketaShipment> _packetaRepo;
    private readonly IPacketaShipmentService _packetaShipmentService;
    private readonly IPacketaShippingOptionService _shippingOptionService;
    public PacketaDeleteShipmentConsumer(IRepository<PacketaShipment> packetaRepo, IPacketaShipmentService packetaShipmentService, IPacketaShippingOptionService packetaShippingOptionService)
    {
        _packetaRepo = packetaRepo;
        _packetaShipmentService = packetaShipmentService;
        _shippingOptionService = packetaShippingOptionService;
    }

    public async Task HandleEventAsync(EntityDeletedEvent<Shipment> eventMessage)
    {
        var shipment = eventMessage.Entity;
        if(shipment is null)
        {
            return;
        }
        if(!await _shippingOptionService.IsPacketaShippingMethodByOrderIdAsync(shipment.OrderId))
        {
            return;
        }
        // If several rows share the shipment id, only the first one returned is used.
        var packetaShipment = await _packetaRepo.Table.Where(p => p.ShipmentId == shipment.Id).FirstOrDefaultAsync();
        // Without a packet id there is no Packeta packet to refer to, so cancellation is skipped.
        if(packetaShipment is null || string.IsNullOrEmpty(packetaShipment.PacketaPacketId))
        {
            return;
        }
        await _packetaShipmentService.CancelPacketaShipmentAsync(packetaShipment);
    }
}
