/*
 * Syncs Packeta parcel statuses into the Packeta shipment records and their linked nopCommerce
 * shipments and orders, and records the changes as shipment events.
 * ProccessPacketaShipmentStatuses loads the current store's settings and selects shipments that
 * are still being tracked. It asks the Packeta SOAP service for each parcel's status and maps the
 * returned code through PacketaPickupStatusMetadata.StatusMap. When the mapped status differs from
 * the stored one, it saves all three records and writes an event through the object overload of
 * AddPacketaShipmentEventAsync. The other overload builds an event from separate values, and
 * GetLastEventsByShipmentIdsAsync reads back the newest event for each shipment.
 */
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Domain.Logging;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Shipping;
using Nop.Data;
using Nop.Services.Configuration;
using Nop.Services.Logging;
using Nop.Services.Orders;
using Nop.Services.Shipping;
using Fendalia.Nop.Shipping.Services.Interfaces;
using Fendalia.Plugin.Shipping.Packeta.Core.Domain;
using Fendalia.Plugin.Shipping.Packeta.Core.Enums;
using Fendalia.Plugin.Shipping.Packeta.Infrastructure.Settings;
using Fendalia.Plugin.Shipping.Packeta.Services.Interfaces;
using System.ServiceModel;
using System.Diagnostics;


namespace Fendalia.Plugin.Shipping.Packeta.Services.Implementations;
/// <summary>
/// Holds no mutable state of its own beyond the injected repositories and services, so every call
/// works only from the database and the settings it loads.
/// </summary>
public class PacketaShipmentStatusService : IPacketaShipmentStatusService, ICarrierShipmentEventService<PacketaShipmentEvent>
{
    #region Fields

    private readonly IRepository<PacketaShipment> _packetaShipmentRepository;
    private readonly IRepository<PacketaShipmentEvent> _packetaShipmentEventRepository;
    private readonly IShipmentService _shipmentService;
    private readonly IOrderService _orderService;
    private readonly ILogger _logger;
    private readonly ISettingService _settingService;
    private readonly IStoreContext _storeContext;
    #endregion

    #region Ctor

    public PacketaShipmentStatusService
    (
        IRepository<PacketaShipment> packetaShipmentRepository,
        IRepository<PacketaShipmentEvent> packetaShipmentEventRepository,
        IShipmentService shipmentService,
        IOrderService orderService,
        ILogger logger,
        ISettingService settingService,
        IStoreContext storeContext
    )
    {
        _packetaShipmentRepository = packetaShipmentRepository;
        _packetaShipmentEventRepository = packetaShipmentEventRepository;
        _shipmentService = shipmentService;
        _orderService = orderService;
        _logger = logger;
        _settingService = settingService;
        _storeContext = storeContext;
    }
    #endregion

    #region Methods
    /// <summary>
    /// Works only with the settings of the current store. When shipping is disabled it does
    /// nothing; when credentials are missing it only writes an information log entry.
    /// </summary>
    public async Task ProccessPacketaShipmentStatuses()
    {
        var currentStore = await _storeContext.GetCurrentStoreAsync();
        var packetaSettings = await _settingService.LoadSettingAsync<PacketaSettings>(currentStore.Id);

        if (packetaSettings.ShippingEnabled)
        {
            // ApiUrl becomes the SOAP endpoint, and ApiPassword is sent with every status request
            // below.
            if (string.IsNullOrEmpty(packetaSettings.ApiKey) || string.IsNullOrEmpty(packetaSettings.ApiPassword) || string.IsNullOrEmpty(packetaSettings.ApiUrl))
                await _logger.InformationAsync("Packeta: Unable to sync Packeta shipment statuses - Api key, Api password or ApiUrl is empty.");
            else
            {
                // Shipments in these states are never queried. A shipment that reaches
                // PickedUpByCustomer or Cancelled therefore drops out of every later run, which is
                // why the PickedUpByCustomer branch below runs at most once per shipment.
                var statusesToIgnore = new[] {
                    PacketaPickupStatus.Created,
                    PacketaPickupStatus.LinkedToNopOrder,
                    PacketaPickupStatus.PickedUpByCustomer,
                    PacketaPickupStatus.Cancelled
                };

                try
                {
                    var stopwatch = Stopwatch.StartNew();
                    var updatedCount = 0;
                    // Loads every matching row into memory before any carrier call is made. Rows
                    // with no linked nopCommerce shipment or order, or with no carrier parcel id,
                    // are left out here.
                    var shipments = await _packetaShipmentRepository.Table
                        .Where(x =>
                            x.ShipmentId != null &&
                            x.OrderId != null &&
                            !string.IsNullOrEmpty(x.CarrierShipmentId) &&
                            !statusesToIgnore.Contains(x.Status)
                        )
                        .ToListAsync();
                    foreach (var shipment in shipments)
                    {
                        // Repeats part of the query filter, so OrderId.Value and ShipmentId.Value
                        // further down cannot throw for rows that reach them.
                        if (shipment.OrderId == null || shipment.CarrierShipmentId == null)
                        {
                            _logger.Error($"Packeta: Could not proccess Packeta shipment - OrderID or PacketID was null. CarrierShipmentId {shipment.Id}");
                            continue;
                        }

                        // A new binding and client are created for each shipment. The receive
                        // limit is raised from the binding's default of 65536 bytes to
                        // int.MaxValue, so large SOAP replies are not rejected.
                        var binding = new BasicHttpsBinding();
                        binding.MaxReceivedMessageSize = 2147483647;
                        var address = new EndpointAddress(packetaSettings.ApiUrl);
                        var client = new PacketaSoapService.PacketeryClient(binding, address);
                        // These defaults are replaced only when the returned code is found in
                        // StatusMap. Otherwise the loop continues before they are used.
                        var newStatus = PacketaPickupStatus.Unknown;
                        string status = "";
                        string code = "";
                        try
                        {
                            var response = await client.packetStatusAsync(packetaSettings.ApiPassword, shipment.CarrierShipmentId);

                            // The same code is cast to int for the map lookup and to uint for the
                            // stored text. For example, a code of 5 is looked up as 5 and saved as
                            // "5".
                            var statusInt = (int)response.packetStatusResult.statusCode;
                            if (PacketaPickupStatusMetadata.StatusMap.TryGetValue(statusInt, out var mappedStatus))
                            {
                                newStatus = mappedStatus;
                                code = ((uint)response.packetStatusResult.statusCode).ToString();
                                status = response.packetStatusResult.statusText;
                            }
                            else
                                continue;
                        }
                        catch (Exception ex)
                        {
                            // A failure for one parcel is logged and skipped, so the remaining
                            // shipments are still processed.
                            _logger.Error($"Packeta: Error fetching packet status. PacketID: {shipment.CarrierShipmentId}", ex);
                            continue;
                        }

                        // When the carrier call fails or returns a code missing from StatusMap,
                        // the shipment is skipped above and its stored status is kept.
                        if (shipment.Status == newStatus)
                            continue;

                        // The status is set before the nopCommerce shipment and order are loaded; if
                        // either is missing the loop skips the save, so the same change is detected
                        // again on the next run.
                        shipment.Status = newStatus;
                        var nopShipment = await _shipmentService.GetShipmentByIdAsync(shipment.ShipmentId.Value);
                        var order = await _orderService.GetOrderByIdAsync(shipment.OrderId.Value);

                        if (nopShipment == null)
                        {
                            _logger.Error($"Packeta: Could not find nopcommerce shipment for packeta shipment. CarrierShipmentId {shipment.Id} PacketID: {shipment.CarrierShipmentId}");
                            continue;
                        }
                        if (order == null)
                        {
                            _logger.Error($"Packeta: Could not find nopcommerce order for packeta shipment. CarrierShipmentId {shipment.Id} PacketID: {shipment.CarrierShipmentId}");
                            continue;
                        }

                        // Only these three statuses touch the nopCommerce records. The dates come
                        // from the time of the sync, not from the carrier. For any other mapped
                        // status, the nopCommerce shipment and order are still saved, but without
                        // changes.
                        if (newStatus == PacketaPickupStatus.Departed)
                        {
                            nopShipment.ShippedDateUtc = DateTime.UtcNow;
                            order.ShippingStatus = ShippingStatus.Shipped;
                        }
                        if (newStatus == PacketaPickupStatus.ReadyForPickup)
                            nopShipment.ReadyForPickupDateUtc = DateTime.UtcNow;
                        if (newStatus == PacketaPickupStatus.PickedUpByCustomer)
                        {
                            order.ShippingStatus = ShippingStatus.Delivered;
                            order.OrderStatus = OrderStatus.Complete;
                            nopShipment.DeliveryDateUtc = DateTime.UtcNow;
                        }

                        // These are three separate saves. If one throws, the outer catch ends the
                        // whole run: earlier saves are kept, later shipments are not processed,
                        // and no summary is logged.
                        await _packetaShipmentRepository.UpdateAsync(shipment);
                        await _shipmentService.UpdateShipmentAsync(nopShipment);
                        await _orderService.UpdateOrderAsync(order);

                        // ShipmentId is never null here because of the query filter, so the
                        // fallback to nopShipment.Id is not reached. The code string is never
                        // empty, since it comes from a mapped numeric code, so the blank check in
                        // the overload does not drop this event.
                        var shipmentEvent = new PacketaShipmentEvent
                        {
                            CarrierShipmentId = shipment.Id,
                            NopShipmentId = shipment.ShipmentId ?? nopShipment.Id,
                            StatusCode = code?.Trim(),
                            EventDesc = status?.Trim(),
                            Location = "",
                            CreatedOnUtc = DateTime.UtcNow
                        };
                        await AddPacketaShipmentEventAsync(shipmentEvent);
                        // Counts shipments whose status change was saved. A failed event insert is
                        // logged inside the overload and the shipment is still counted.
                        updatedCount++;
                    }
                    
                    stopwatch.Stop();
                    // Reached only when the loop finishes without an unhandled exception.
                    await _logger.InformationAsync($"Packeta: Shipment status sync completed. Updated {updatedCount} shipment(s) in {stopwatch.Elapsed.TotalSeconds:F2} seconds.");
                }
                catch (Exception ex)
                {
                    // Catches failures in the initial query and in the saves, which stop the run.
                    // Per-parcel carrier errors are handled inside the loop instead.
                    _logger.Error("Packeta: Fatal error processing packeta shipment.", ex);
                }
            }
        }
    }

    /// <summary>
    /// Does nothing when both statusCode and description are blank. Otherwise it checks that the
    /// PacketaShipment exists and, when nopShipmentId is null, takes the linked shipment id from
    /// that record. Errors are logged rather than thrown. Code and description are trimmed, but
    /// location is stored as given.
    /// </summary>
    public async Task AddPacketaShipmentEventAsync(int CarrierShipmentId, int? nopShipmentId, string statusCode, string description, string location = "")
    {
        if (string.IsNullOrWhiteSpace(statusCode) && string.IsNullOrWhiteSpace(description))
            return;

        try
        {
            var shipment = await _packetaShipmentRepository.GetByIdAsync(CarrierShipmentId);
            if (shipment == null)
            {
                await _logger.WarningAsync($"Packeta: Attempted to log event for non-existent PacketaShipment ID: {CarrierShipmentId}");
                return;
            }

            var shipmentEvent = new PacketaShipmentEvent
            {
                CarrierShipmentId = CarrierShipmentId,
                NopShipmentId = nopShipmentId ?? shipment.ShipmentId,
                StatusCode = statusCode?.Trim(),
                EventDesc = description?.Trim(),
                Location = location,
                CreatedOnUtc = DateTime.UtcNow
            };

            await _packetaShipmentEventRepository.InsertAsync(shipmentEvent);
        }
        catch (Exception ex)
        {
            await _logger.ErrorAsync($"Packeta: Error while adding shipment event for PacketaShipment ID {CarrierShipmentId}.", ex);
        }
    }

    /// <summary>
    /// Only a null argument throws. Blank content or a CarrierShipmentId of zero or less returns
    /// without a log entry, and insert errors are logged. The caller must fill in NopShipmentId and
    /// CreatedOnUtc, because nothing here sets them.
    /// </summary>
    public async Task AddPacketaShipmentEventAsync(PacketaShipmentEvent shipmentEvent)
    {
        if (shipmentEvent == null)
            throw new ArgumentNullException(nameof(shipmentEvent));

        if (string.IsNullOrWhiteSpace(shipmentEvent.StatusCode) && string.IsNullOrWhiteSpace(shipmentEvent.EventDesc))
            return;
        if (shipmentEvent.CarrierShipmentId <= 0)
            return;

        try
        {
            await _packetaShipmentEventRepository.InsertAsync(shipmentEvent);
        }
        catch (Exception ex)
        {
            var shipmentIdInfo = shipmentEvent.CarrierShipmentId <= 0 ? "unknown" : shipmentEvent.CarrierShipmentId.ToString();
            await _logger.ErrorAsync($"Packeta: Error while adding shipment event for PacketaShipment ID {shipmentIdInfo}.", ex);
        }
    }

    /// <summary>
    /// Returns an empty dictionary for null or empty input. Otherwise it loads every event of the
    /// listed shipments, newest first, and keeps the first event of each group. For example, if
    /// shipment 4 has events at 10:00 and 11:00, the 11:00 event is returned, and a listed shipment
    /// with no events gets no key. When two events have the same timestamp, which one wins depends
    /// on the order the database returns them in.
    /// </summary>
    public async Task<IDictionary<int, PacketaShipmentEvent>> GetLastEventsByShipmentIdsAsync(List<int> shipmentIds)
    {
        if (shipmentIds == null || shipmentIds.Count == 0)
            return new Dictionary<int, PacketaShipmentEvent>();

        var list = await _packetaShipmentEventRepository.Table
            .Where(e => shipmentIds.Contains(e.CarrierShipmentId))
            .OrderByDescending(e => e.CreatedOnUtc)
            .ToListAsync();

        return list
            .GroupBy(e => e.CarrierShipmentId)
            .Select(g => g.First())
            .ToDictionary(e => e.CarrierShipmentId, e => e);
    }
    #endregion
}
