/*
 * Creates the carrier packet for each shipment row that nopCommerce inserts, by handing it to the
 * Packeta API service.
 */
using Nop.Core.Domain.Shipping;
using Fendalia.Nop.Shipping.Extensions;
using Nop.Core.Events;
using Nop.Services.Events;
using Fendalia.Plugin.Shipping.Packeta.Services.Interfaces;

namespace Fendalia.Plugin.Shipping.Packeta.Infrastructure.Events;

public class PacketaAddShipmentConsumer : IConsumer<EntityInsertedEvent<Shipment>>
{
    private readonly IPacketaApiService _packetaApiService;

    public PacketaAddShipmentConsumer(
        IPacketaApiService packetaApiService
    )
    {
        _packetaApiService = packetaApiService;
    }

    public async Task HandleEventAsync(EntityInsertedEvent<Shipment> eventMessage)
    {
        var shipment = eventMessage.Entity;
        if (shipment == null)
            return;

        // No check of the shipping method happens here. Any choice about whether the shipment
        // belongs to Packeta is left to CreateShipmentAsync.
        await _packetaApiService.CreateShipmentAsync(shipment);
    }
}
