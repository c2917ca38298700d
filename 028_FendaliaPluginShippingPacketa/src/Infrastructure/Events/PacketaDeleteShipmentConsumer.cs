/*
 * Reacts when nopCommerce deletes a shipment. It first checks that the order was shipped with a
 * Packeta method. It then finds the plugin's PacketaShipment row linked to that shipment and hands
 * the row to the admin service for cancellation. Each check returns early and does nothing, so
 * deleting other carriers' shipments is left alone.
 */
using Fendalia.Nop.Shipping.Extensions;
using Fendalia.Plugin.Shipping.Packeta.Core.Domain;
using Fendalia.Plugin.Shipping.Packeta.Services.Interfaces;
using Nop.Core.Domain.Shipping;
using Nop.Core.Events;
using Nop.Services.Events;
using Fendalia.Plugin.Shipping.Packeta.Infrastructure.Settings;
using Nop.Data;

namespace Fendalia.Plugin.Shipping.Packeta.Infrastructure.Events;

public class PacketaDeleteShipmentConsumer : IConsumer<EntityDeletedEvent<Shipment>>
{
    private readonly IRepository<PacketaShipment> _packetaRepo;
    private readonly IPacketaShippingOptionService _shippingOptionService;
    private readonly IPacketaShipmentAdminService _packetaShipmentAdminService;

    public PacketaDeleteShipmentConsumer(
        IRepository<PacketaShipment> packetaRepo,
        IPacketaShipmentAdminService packetaShipmentAdminService,
        IPacketaShippingOptionService packetaShippingOptionService)
    {
        _packetaRepo = packetaRepo;
        _packetaShipmentAdminService = packetaShipmentAdminService;
        _shippingOptionService = packetaShippingOptionService;
    }

    /// <summary>
    /// On shipment delete, cancel the Packeta packet if it was created for a Packeta
    /// shipping option.
    /// </summary>
    public async Task HandleEventAsync(EntityDeletedEvent<Shipment> eventMessage)
    {
        var shipment = eventMessage.Entity;
        if (shipment == null)
            return;

        // This check comes first so that orders shipped by other carriers never trigger a
        // repository query.
        if (!await _shippingOptionService.IsPacketaShippingMethodByOrderIdAsync(shipment.OrderId))
            return;

        var packeta = await _packetaRepo.Table
            .FirstOrDefaultAsync(p => p.ShipmentId == shipment.Id);
        // An empty CarrierShipmentId means no packet exists at the carrier, so there is nothing to
        // cancel. If several rows share the ShipmentId, only the first one found is used.
        if (packeta == null || string.IsNullOrEmpty(packeta.CarrierShipmentId))
            return;
        await _packetaShipmentAdminService.CancelPacketaShipmentAsync(packeta);
    }
}
