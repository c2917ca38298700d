/*
 * Synchronises PPL carrier tracking with nopCommerce shipments and orders, and stores a history of
 * status events. The sync first checks store-scoped settings and credentials, then selects linked
 * PPL shipments whose status still needs watching. It fetches the carrier's status code list once,
 * then fetches tracking for each shipment and maps it to a PickupPointStatus. Only a changed
 * status writes the PPL record, the nop shipment and the order, and then adds an event. Events can
 * also be added directly through either overload, and the newest event per PPL shipment can be
 * looked up in one query.
 */
using System.Diagnostics;
using Fendalia.Plugin.Shipping.PPL.Core.Domain;
using Fendalia.Plugin.Shipping.PPL.Core.Enums;
using Fendalia.Plugin.Shipping.PPL.Infrastructure.Settings;
using Fendalia.Plugin.Shipping.PPL.Services.Helpers;
using Fendalia.Plugin.Shipping.PPL.Services.Interfaces;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Data;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Media;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Core.Domain.Shipping;
using Nop.Core.Domain.Stores;
using Nop.Services.Catalog;
using Nop.Services.Configuration;
using Nop.Services.Directory;
using Nop.Services.Events;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Media;
using Nop.Services.Orders;
using Nop.Services.Payments;
using Nop.Services.Shipping;
using Nop.Web.Framework.Mvc;
using Nop.Web.Models.Common;
using Fendalia.Plugin.Shipping.PPL.Api.DTOs;
using Fendalia.Nop.Shipping.Services.Interfaces;
using Nop.Services.Stores;
using Nop.Services.Messages;
using Nop.Core.Domain.Messages;
using Nop.Services.Shipping.Pickup;
using Nop.Services.Tax;
using Microsoft.AspNetCore.Mvc;

namespace Fendalia.Plugin.Shipping.PPL.Services.Implementations;

/// <summary>
/// Implements both the status-sync interface and the generic carrier event interface over the same
/// event repository.
/// </summary>
public class PPLShipmentStatusService : IPPLShipmentStatusService, ICarrierShipmentEventService<PPLShipmentEvent>
{
    private readonly IRepository<PPLShipment> _pplShipmentRepository;
    private readonly IShipmentService _shipmentService;
    private readonly ILogger _logger;
    private readonly ISettingService _settingService;
    private readonly IStoreContext _storeContext;
    private readonly IOrderService _orderService;
    private readonly IPPLApiService _pplApiService;
    /// <summary>
    /// Event rows point back to their parent through CarrierShipmentId, which holds the internal
    /// PPLShipment.Id rather than the carrier's own shipment number.
    /// </summary>
    private readonly IRepository<PPLShipmentEvent> _pplShipmentEventRepository;
    private readonly INotificationService _notificationService;

    public PPLShipmentStatusService(
        IRepository<PPLShipment> pplShipmentRepository,
        IShipmentService shipmentService,
        ILogger logger,
        ISettingService settingService,
        IStoreContext storeContext,
        IOrderService orderService,
        IPPLApiService pplApiService,
        IRepository<PPLShipmentEvent> pplShipmentEventRepository,
        INotificationService notificationService)
    {
        _pplShipmentRepository = pplShipmentRepository;
        _shipmentService = shipmentService;
        _logger = logger;
        _settingService = settingService;
        _storeContext = storeContext;
        _orderService = orderService;
        _pplApiService = pplApiService;
        _pplShipmentEventRepository = pplShipmentEventRepository;
        _notificationService = notificationService;
    }


    /// <summary>
    /// Failures for one shipment are logged and skipped. Any exception escaping the per-shipment
    /// steps reaches the outer catch and ends the rest of the run.
    /// </summary>
    public async Task ProccessPPLShipmentStatuses()
    {
        var store = await _storeContext.GetCurrentStoreAsync();
        // Settings are loaded for the current store's id, so credentials and the enabled flag are
        // per store.
        var settings = await _settingService.LoadSettingAsync<PPLSettings>(store.Id);

        if (!settings.ShippingEnabled)
        {
            return;
        }

        if (string.IsNullOrEmpty(settings.ClientID) ||
            string.IsNullOrEmpty(settings.ClientSecret) ||
            string.IsNullOrEmpty(settings.ApiUrl))
        {
            await _logger.InformationAsync("PPL: Unable to sync PPL shipment statuses - client ID, client secret or ApiUrl is empty.");
            return;
        }

        // Shipments in these statuses are not queried. PickedUpByCustomer is also the terminal
        // status set below, so a shipment drops out of later runs once it reaches it.
        var statusesToIgnore = new[]
        {
            PickupPointStatus.Created,
            PickupPointStatus.LinkedToNopOrder,
            PickupPointStatus.PickedUpByCustomer
        };

        var stopwatch = Stopwatch.StartNew();
        var updatedCount = 0;

        try
        {
            var shipmentsToSync = new List<PPLShipment>();

            // The filter, including Contains on the local array, runs in the database, and the
            // whole list is materialised before any API call is made.
            foreach (var ps in await _pplShipmentRepository.Table.Where(s => s.ShipmentId != null &&
                                                                             s.OrderId != null &&
                                                                             !string.IsNullOrEmpty(s.PPLBatchId) &&
                                                                             !string.IsNullOrEmpty(s.CarrierShipmentId) &&
                                                                             !statusesToIgnore.Contains(s.Status)).ToListAsync())
            {
                shipmentsToSync.Add(ps);
            }

            // The status code list is requested once per run, and only when there is at least one
            // shipment to check.
            if (shipmentsToSync.Any())
            {
                var allCodes = await _pplApiService.GetAllStatusCodesAsync();

                foreach (var pplShipment in shipmentsToSync)
                {
                    var lastShipmentEvent = default(TrackEvent);

                    // Repeats part of the query filter. ShipmentId is not rechecked here because
                    // the query already excludes nulls, which the null-forgiving access further
                    // down relies on.
                    if (string.IsNullOrEmpty(pplShipment.CarrierShipmentId) ||
                        string.IsNullOrEmpty(pplShipment.PPLBatchId) ||
                        pplShipment.OrderId == null)
                    {
                        await _logger.ErrorAsync($"PPL: Missing PacketID or OrderID. CarrierShipmentId: {pplShipment.Id}");
                        continue;
                    }

                    PPLShipmentTrackingResponse response;
                    // A failing tracking call for one packet is logged and skipped, so the
                    // remaining shipments are still processed.
                    try
                    {
                        response = await _pplApiService.GetShipmentTrackingAsync(pplShipment.CarrierShipmentId);
                    }
                    catch (Exception ex)
                    {
                        await _logger.ErrorAsync($"PPL: Error fetching tracking info for packet {pplShipment.CarrierShipmentId}", ex);
                        continue;
                    }

                    if (response == null)
                    {
                        await _logger.WarningAsync($"PPL: No tracking info for packet {pplShipment.CarrierShipmentId}");
                        continue;
                    }

                    // The final entry of Events is treated as the latest. The value is null when
                    // TrackAndTrace is null or the list is empty.
                    lastShipmentEvent = response.TrackAndTrace?.Events.LastOrDefault();

                    // An unknown code only produces a warning, and mapping continues. The numeric
                    // StatusId is compared as a string against each Code.
                    if (lastShipmentEvent != null &&
                        !allCodes.Any(x => x.Code == lastShipmentEvent.StatusId.ToString()))
                    {
                        await _logger.WarningAsync($"PPL: Unknown event code {response.TrackAndTrace?.LastEventCode} for shipment {response.ShipmentNumber}");
                    }

                    // These stay null when TrackAndTrace is missing, in which case the mapper
                    // receives only ShipmentState and a null code.
                    var statusCode = default(string);
                    var statusMessage = default(string);
                    var statusDate = default(DateTime?);

                    if (response.TrackAndTrace != null)
                    {
                        statusCode = response.TrackAndTrace.LastEventCode;
                        statusMessage = response.TrackAndTrace.LastEventName;
                        statusDate = response.TrackAndTrace.LastEventDate;
                    }

                    var newStatus = ShipmentStatusMapper.Map(response.ShipmentState, statusCode);

                    // Writes and events happen only on a change. For example, two runs both
                    // mapping to BeingDelivered update the shipment on the first run only.
                    if (pplShipment.Status != newStatus)
                    {
                        // The new status is set in memory before the shipment and order are
                        // loaded. If either is missing, the continue below skips every save, so
                        // the next run sees the old status and tries again.
                        pplShipment.Status = newStatus;

                        var shipment = await _shipmentService.GetShipmentByIdAsync(pplShipment.ShipmentId!.Value);
                        var order = await _orderService.GetOrderByIdAsync(pplShipment.OrderId!.Value);

                        if (shipment == null || order == null)
                        {
                            await _logger.ErrorAsync($"PPL: Missing shipment/order for pplShipment {pplShipment.Id}");
                            continue;
                        }

                        switch (newStatus)
                        {
                            case PickupPointStatus.BeingDelivered:
                                // Keeps the first shipped timestamp. The order is marked Shipped
                                // only on that first transition.
                                if (!shipment.ShippedDateUtc.HasValue)
                                {
                                    shipment.ShippedDateUtc = DateTime.UtcNow;
                                    order.ShippingStatus = ShippingStatus.Shipped;
                                }
                                break;

                            case PickupPointStatus.InPickupPoint:
                                // Overwritten each time the status changes into InPickupPoint.
                                shipment.ReadyForPickupDateUtc = DateTime.UtcNow;
                                break;

                            // Sets the delivery time, marks the order delivered and completes it.
                            case PickupPointStatus.PickedUpByCustomer:
                                shipment.DeliveryDateUtc = DateTime.UtcNow;
                                order.ShippingStatus = ShippingStatus.Delivered;
                                order.OrderStatus = OrderStatus.Complete;
                                break;
                        }

                        // Each entity is saved in its own call. An exception from a later call
                        // goes to the outer catch and stops the run, and the earlier writes stay
                        // in place.
                        await _pplShipmentRepository.UpdateAsync(pplShipment);
                        await _shipmentService.UpdateShipmentAsync(shipment);
                        await _orderService.UpdateOrderAsync(order);

                        // CarrierShipmentId receives the internal PPLShipment.Id, and Location is
                        // left unset. If TrackAndTrace was null, both code and description are
                        // null, and the overload below inserts nothing.
                        var pplShipmentEvent = new PPLShipmentEvent()
                        {
                            CarrierShipmentId = pplShipment.Id,
                            NopShipmentId = shipment.Id,
                            StatusCode = statusCode,
                            CreatedOnUtc = DateTime.UtcNow,
                            EventDesc = statusMessage
                        };
                        await AddPPLShipmentEventAsync(pplShipmentEvent);
                        updatedCount++;
                    }
                }
            }

            // The timing summary is logged only when the run finishes without reaching the outer
            // catch.
            stopwatch.Stop();
            await _logger.InformationAsync($"PPL: Shipment sync finished. Updated {updatedCount} shipment(s) in {stopwatch.Elapsed.TotalSeconds:F2}s.");
        }
        catch (Exception ex)
        {
            await _logger.ErrorAsync("PPL: Fatal error during shipment sync.", ex);
        }
    }


    /// <summary>
    /// Skips the insert when code and description are both blank. It checks that the PPLShipment
    /// exists and falls back to that record's ShipmentId when nopShipmentId is null. Code and
    /// description are trimmed, while location is stored as given. Errors are logged, not thrown.
    /// </summary>
    public async Task AddPPLShipmentEventAsync(int CarrierShipmentId, int? nopShipmentId, string statusCode, string description, string location = "")
    {
        if (string.IsNullOrWhiteSpace(statusCode) && string.IsNullOrWhiteSpace(description))
        {
            return;
        }

        try
        {
            var pplShipment = await _pplShipmentRepository.GetByIdAsync(CarrierShipmentId);
            if (pplShipment == null)
            {
                await _logger.WarningAsync($"PPL Attempted to log event for non-existent PPLShipment ID: {CarrierShipmentId}");
                return;
            }

            var newEvent = new PPLShipmentEvent
            {
                CarrierShipmentId = CarrierShipmentId,
                NopShipmentId = nopShipmentId ?? pplShipment.ShipmentId,
                StatusCode = statusCode?.Trim(),
                EventDesc = description?.Trim(),
                Location = location,
                CreatedOnUtc = DateTime.UtcNow
            };

            await _pplShipmentEventRepository.InsertAsync(newEvent);
        }
        catch (Exception ex)
        {
            await _logger.ErrorAsync($"PPL Error while adding shipment event for PPLShipment ID {CarrierShipmentId}.", ex);
        }
    }

    /// <summary>
    /// Unlike the id-based overload, this one throws on a null argument, does not check that the
    /// PPLShipment exists, and inserts the caller's object without trimming. It returns silently
    /// for blank content or a CarrierShipmentId of zero or less.
    /// </summary>
    public async Task AddPPLShipmentEventAsync(PPLShipmentEvent shipmentEvent)
    {
        if (shipmentEvent == null)
        {
            throw new ArgumentNullException(nameof(shipmentEvent));
        }

        if (string.IsNullOrWhiteSpace(shipmentEvent.StatusCode) &&
            string.IsNullOrWhiteSpace(shipmentEvent.EventDesc))
        {
            return;
        }

        if (shipmentEvent.CarrierShipmentId <= 0)
        {
            return;
        }

        try
        {
            await _pplShipmentEventRepository.InsertAsync(shipmentEvent);
        }
        catch (Exception ex)
        {
            await _logger.ErrorAsync(
                $"PPL Error while adding shipment event for PPLShipment ID {(shipmentEvent.CarrierShipmentId <= 0 ? "unknown" : shipmentEvent.CarrierShipmentId.ToString())}.",
                ex);
        }
    }


    /// <summary>
    /// The keys and ids are PPLShipment ids, matched against CarrierShipmentId, not nop shipment
    /// ids. Ids with no events are absent from the result, and a null or empty list returns an
    /// empty dictionary without querying.
    /// </summary>
    public async Task<IDictionary<int, PPLShipmentEvent>> GetLastEventsByShipmentIdsAsync(List<int> shipmentIds)
    {
        if (shipmentIds == null || shipmentIds.Count == 0)
        {
            return new Dictionary<int, PPLShipmentEvent>();
        }

        // Sorting newest first in the query lets the in-memory grouping below keep that order
        // inside each group.
        var events = await _pplShipmentEventRepository.Table
            .Where(e => shipmentIds.Contains(e.CarrierShipmentId))
            .OrderByDescending(e => e.CreatedOnUtc)
            .ToListAsync();

        // GroupBy preserves source order within each group, so First is the newest event. When two
        // events share the same CreatedOnUtc, the one returned is whichever the database listed
        // first.
        return events
            .GroupBy(e => e.CarrierShipmentId)
            .ToDictionary(g => g.Key, g => g.First());
    }
}
