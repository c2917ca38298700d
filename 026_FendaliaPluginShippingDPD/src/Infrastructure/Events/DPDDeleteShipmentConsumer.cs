/*
 * When a store shipment is deleted, this consumer looks up the linked DPD record that has already
 * reached the carrier. It puts that record's order back to Pending and resets the record to the
 * linked-to-order state with its shipment and carrier fields cleared. The carrier-side shipment is
 * not cancelled here; the admin only gets a warning to cancel it with DPD. Errors raised after the
 * record is found are logged and shown as an error notification.
 */
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Shipping;
using Nop.Core.Events;
using Nop.Data;
using Nop.Services.Events;
using Nop.Services.Logging;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Fendalia.Plugin.Shipping.DPD.Core.Domain;
using Fendalia.Plugin.Shipping.DPD.Core.Enums;

namespace Fendalia.Plugin.Shipping.DPD.Infrastructure.Events;

/// <summary>
/// Represents event consumer to handles Shipment delete event 
/// </summary>
public class DPDDeleteShipmentConsumer : IConsumer<EntityDeletedEvent<Shipment>>
{
    private readonly IRepository<DPDShipment> _dpdShipmentRepo;
    private readonly IOrderService _orderService;
    private readonly ILogger _logger;
    private readonly INotificationService _notificationService;

    public DPDDeleteShipmentConsumer(
    IRepository<DPDShipment> dpdShipmentRepo,
    IOrderService orderService,
    ILogger logger,
    INotificationService notificationService)
    {
        _dpdShipmentRepo = dpdShipmentRepo;
        _orderService = orderService;
        _logger = logger;
        _notificationService = notificationService;
    }

    /// <summary>
    /// Handle event
    /// </summary>
    /// <param name="eventMessage">Event</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    public async Task HandleEventAsync(EntityDeletedEvent<Shipment> eventMessage)
    {
        var shipment = eventMessage.Entity;

        // A deleted-entity event without an entity has nothing to match.
        if (shipment == null)
            return;

        //Get DPD shipment
        var dpdShipment = await _dpdShipmentRepo.Table
            .Where(p => p.ShipmentId == shipment.Id &&
            (p.Status == PickupPointStatus.OrderCreatedByDPD ||
             p.Status == PickupPointStatus.PackageSentToDPD ||
             p.Status == PickupPointStatus.AcceptedByDPD)).FirstOrDefaultAsync();

        // Only records in one of three carrier-side statuses match. A record in any other status,
        // or one without a carrier id, leaves nothing to undo.
        if (dpdShipment == null || string.IsNullOrEmpty(dpdShipment.CarrierShipmentId))
            return;

        try
        {
            //Set order status as pending
            var order = await _orderService.GetOrderByIdAsync(dpdShipment.OrderId ?? 0);
            // An OrderId of null is passed as 0, which finds no order, so only the DPD record is
            // reset.
            if (order != null)
            {
                // The order goes back to Pending because its shipment no longer exists.
                order.OrderStatus = OrderStatus.Pending;
                await _orderService.UpdateOrderAsync(order);
            }

            //Update DPD shipment order status and delete shipment
            dpdShipment.Status = PickupPointStatus.LinkedToNopOrder;
            // Clearing these fields detaches the record from the deleted shipment and the carrier;
            // together with the new status, the lookup above will no longer match it.
            dpdShipment.ShipmentId = null;
            dpdShipment.CarrierShipmentId = null;
            dpdShipment.CarrierShipmentCreatedOnUtc = null;
            // The order is saved before the record. If this update fails, the order stays Pending
            // while the record keeps its old status and fields.
            await _dpdShipmentRepo.UpdateAsync(dpdShipment);

            //Warning
            _notificationService.WarningNotification("DPD: Zásilku je zapotřebí zrušit v klientské sekci, nebo kontaktujte DPD zákaznickou péči přes tel.číslo / kontaktním formulářem.");
        }
        catch (Exception e)
        {
            await _logger.ErrorAsync("DPD - Chyba při rušení zásilky", e);
            _notificationService.ErrorNotification("DPD: Chyba při rušení zásilky" + e.Message);
        }
    }
}
