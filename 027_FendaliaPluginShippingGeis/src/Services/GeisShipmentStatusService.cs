/*
 * Polls the Geis carrier for the current state of tracked parcels, copies it onto the matching
 * nopCommerce shipment and order, and records each change as a shipment event.
 * ProcessGeisShipmentStatusesAsync loads the current store's Geis settings and selects
 * GeisShipment rows that still need tracking. It asks the SOAP service about one parcel at a time
 * and maps the carrier code to a PickupStatus. When that status changed, it saves the
 * GeisShipment, shipment and order, then inserts an event through the object overload of
 * AddGeisShipmentEventAsync. The other overload builds the event itself from loose values.
 */
using Fendalia.Nop.Shipping.Core.Domain;
using Fendalia.Nop.Shipping.Core.Enums;
using Fendalia.Plugin.Shipping.Geis.Domain;
using Fendalia.Plugin.Shipping.Geis.Helpers;
using Fendalia.Plugin.Shipping.Geis.Interfaces;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Shipping;
using Nop.Data;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Orders;
using Nop.Services.Shipping;
using Nop.Services.Shipping.Pickup;
using System.Linq.Expressions;
using System.Reflection;
using System.Reflection.Metadata.Ecma335;
using System.Linq;
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using GServiceProd;
using Nop.Core.Domain.Customers;

namespace Fendalia.Plugin.Shipping.Geis.Services
{
    public class GeisShipmentStatusService : IGeisShipmentStatusService
    {
        private readonly IRepository<GeisShipment> _geisShipmentRepository;
        private readonly IRepository<GeisShipmentEvent> _geisShipmentEventRepository;
        private readonly IShipmentService _shipmentService;
        private readonly IOrderService _orderService;
        private readonly IGeisSoapApiService _geisApiService;
        private readonly IStoreContext _storeContext;
        private readonly ISettingService _settingService;
        private readonly ILogger _logger;

        public GeisShipmentStatusService(
            IRepository<GeisShipment> geisShipmentRepository,
            IRepository<GeisShipmentEvent> geisShipmentEventRepository,
            IShipmentService shipmentService,
            IOrderService orderService,
            IGeisSoapApiService geisApiService,
            IStoreContext storeContext,
            ISettingService settingService,
            ILogger logger
            )
        {
            _geisShipmentRepository = geisShipmentRepository;
            _geisShipmentEventRepository = geisShipmentEventRepository;
            _shipmentService = shipmentService;
            _orderService = orderService;
            _geisApiService = geisApiService;
            _storeContext = storeContext;
            _settingService = settingService;
            _logger = logger;
        }

        /// <summary>
        /// Runs one sync pass and returns nothing; outcomes are visible only through the log and
        /// the saved entities. It returns early without logging when shipping is disabled, and with
        /// an information entry when the client code, password or ApiUrl is empty.
        /// </summary>
        public async Task ProcessGeisShipmentStatusesAsync()
        {
            // Delivered is in this list, so a parcel saved as Delivered drops out of every later
            // run. New and Declared parcels are not polled at all.
            var statusesToIgnore = new[]
            {
                PickupStatus.New,
                PickupStatus.Declared,
                PickupStatus.Delivered
            };
            var store = await _storeContext.GetCurrentStoreAsync();
            var geisSettings = await _settingService.LoadSettingAsync<GeisSettings>(store.Id);
            if (!geisSettings.ShippingEnabled) return;
            if (string.IsNullOrEmpty(geisSettings.ClientCode) || string.IsNullOrEmpty(geisSettings.ClientPassword) || string.IsNullOrEmpty(geisSettings.ApiUrl))
            {
                await _logger.InformationAsync("Geis: Unable to sync Geis shipment statuses - client code, client password or ApiUrl is empty.");
                return;
            }
            var stopwatch = Stopwatch.StartNew();
            var updatedCount = 0;
            try
            {
                // Only rows linked to both a nop shipment and an order, with a carrier number and
                // a status outside the ignore list, are loaded, all at once into memory.
                var shipmentsToCheck = await _geisShipmentRepository.Table
                .Where(x => x.ShipmentId != null && 
                x.OrderId != null && 
                !string.IsNullOrEmpty(x.CarrierShipmentId) &&
                !statusesToIgnore.Contains(x.Status)
                )
                .ToListAsync();

                if (!shipmentsToCheck.Any())
                {
                    stopwatch.Stop();
                    await _logger.InformationAsync("Geis: No shipments to sync.");
                    return;
                }

                // The code list is fetched once per run and used only for the unknown-code warning
                // below.
                var geisStatuses = await _geisApiService.GetAllStatusCodesAsync(2);

                foreach (var geisShipment in shipmentsToCheck)
                {
                    if (string.IsNullOrEmpty(geisShipment.CarrierShipmentId) || geisShipment.OrderId == null)
                    {
                        await _logger.ErrorAsync($"{GeisHelper.LOG_HEADER}: Missing CarrierShipmentId or OrderId. CarrierShipmentId: {geisShipment.Id}");
                        continue;
                    }

                    // Each request carries a single parcel number. A failed call skips just this
                    // parcel, while other exceptions reach the outer catch.
                    var shipmentStatusRequest = new ShipmentStatusRequest
                    {
                        ShipmentsNumbers = new ShipmentStatusItem[]
                    {
                        new ShipmentStatusItem
                        {
                            ShipmentNumber = geisShipment.CarrierShipmentId
                        }
                    }
                    };
                    ShipmentStatusResponse[] shipmentStatuses;
                    try
                    {
                        shipmentStatuses = await _geisApiService.ShipmentStatusAsync(shipmentStatusRequest);
                    }
                    catch (Exception exc)
                    {
                        await _logger.ErrorAsync($"Geis: Error fetching status info for shipment {geisShipment.CarrierShipmentId}", exc);
                        continue;
                    }
                    if (shipmentStatuses is null)
                    {
                        await _logger.WarningAsync($"Geis: No status info for shipment {geisShipment.CarrierShipmentId}");
                        continue;
                    }
                    // Only the first element of the response is used as the parcel's current
                    // status.
                    var lastShipmentStatus = shipmentStatuses.FirstOrDefault();
                    if (lastShipmentStatus is null)
                    {
                        await _logger.WarningAsync($"Geis: Empty status list for shipment {geisShipment.CarrierShipmentId}");
                        continue;
                    }
                    // An unknown code is only logged; it still goes through the mapper and can
                    // change the status.
                    if (!geisStatuses.Any(x => x.Code == lastShipmentStatus.StatusCode))
                    {
                        await _logger.WarningAsync($"{GeisHelper.LOG_HEADER}: Unknown event code {lastShipmentStatus.StatusCode} for shipment number {lastShipmentStatus.ShipmentNumber}");
                    }

                    var statusCode = lastShipmentStatus.StatusCode;
                    var statusName = lastShipmentStatus.StatusName;
                    var mappedStatus = GeisStatusMapper.Map(statusCode, statusName);

                    // An unchanged status means no writes and no event, so repeated runs do not
                    // add duplicate events for the same state.
                    if (geisShipment.Status == mappedStatus)
                        continue;

                    // The status is changed in memory before the shipment and order are loaded. If
                    // either is missing, nothing is saved, and the next run sees the same change
                    // again.
                    geisShipment.Status = mappedStatus;

                    var nopShipment = await _shipmentService.GetShipmentByIdAsync(geisShipment.ShipmentId.Value);
                    var nopOrder = await _orderService.GetOrderByIdAsync(geisShipment.OrderId.Value);
                    if (nopShipment == null || nopOrder == null)
                    {
                        await _logger.ErrorAsync($"{GeisHelper.LOG_HEADER}: Missing shipment/order for GeisShipment {geisShipment.Id}");
                        continue;
                    }

                    switch (mappedStatus)
                    {
                        case PickupStatus.Shipped:
                            // The shipped date and order shipping status are set only the first
                            // time. For example, a parcel going Shipped, then ReadyToPickup, then
                            // Shipped again keeps its first ShippedDateUtc.
                            if (!nopShipment.ShippedDateUtc.HasValue)
                            {
                                nopShipment.ShippedDateUtc = DateTime.UtcNow;
                                nopOrder.ShippingStatus = ShippingStatus.Shipped;
                            }
                            break;

                        case PickupStatus.ReadyToPickup:
                            // Unlike the shipped date, this date is overwritten whenever the
                            // status changes back to ReadyToPickup from another status.
                            nopShipment.ReadyForPickupDateUtc = DateTime.UtcNow;
                            break;

                        // Delivery also marks the order Complete. After this save the row matches
                        // the ignore list and is not polled again.
                        case PickupStatus.Delivered:
                            nopShipment.DeliveryDateUtc = DateTime.UtcNow;
                            nopOrder.ShippingStatus = ShippingStatus.Delivered;
                            nopOrder.OrderStatus = OrderStatus.Complete;
                            break;

                        // Other mapped statuses only change the GeisShipment status and produce an
                        // event.
                        default:
                            break;
                    }

                    // The three updates are saved one by one. If a later one throws, the earlier
                    // ones stay saved and the outer catch ends the run.
                    await _geisShipmentRepository.UpdateAsync(geisShipment);
                    await _shipmentService.UpdateShipmentAsync(nopShipment);
                    await _orderService.UpdateOrderAsync(nopOrder);

                    // CarrierShipmentId here receives the GeisShipment row Id, not the carrier's
                    // parcel number. The first overload looks it up by that same Id.
                    var shipmentEvent = new GeisShipmentEvent
                    {
                        CarrierShipmentId = geisShipment.Id,
                        NopShipmentId = nopShipment.Id,
                        StatusCode = statusCode,
                        EventDesc = statusName,
                        CreatedOnUtc = DateTime.UtcNow
                    };
                    
                    // This overload logs insert failures instead of throwing them, so the parcel
                    // is counted as updated even if its event was not stored.
                    await AddGeisShipmentEventAsync(shipmentEvent);

                    updatedCount++;
                }

                stopwatch.Stop();

                await _logger.InformationAsync(
                    $"{GeisHelper.LOG_HEADER}: Shipment sync finished. Updated {updatedCount} shipment(s) in {stopwatch.Elapsed.TotalSeconds:F2}s.");
            }
            catch (Exception exc)
            {
                // Any exception but a failed status call aborts the remaining parcels of this run.
                // Updates already saved stay saved.
                stopwatch.Stop();

                await _logger.ErrorAsync("Geis: Fatal error during shipment sync.", exc);
            }
        }

        /// <summary>
        /// Builds and inserts an event from loose values. It returns without writing when the
        /// status code and description are both blank or whitespace, or when no GeisShipment has
        /// the given Id.
        /// </summary>
        public async Task AddGeisShipmentEventAsync(
            int CarrierShipmentId,
            int? nopShipmentId,
            string statusCode,
            string description,
            string location = ""
        )
        {
            if (string.IsNullOrWhiteSpace(statusCode) && string.IsNullOrWhiteSpace(description))
                return;

            try
            {
                var geisShipment = await _geisShipmentRepository.GetByIdAsync(CarrierShipmentId);
                if (geisShipment == null)
                {
                    await _logger.WarningAsync($"{GeisHelper.LOG_HEADER} Attempted to log event for non-existent GeisShipment ID: {CarrierShipmentId}");
                    return;
                }

                // When nopShipmentId is null, the event takes the shipment Id linked to the
                // GeisShipment. Code and description are trimmed, and the location is stored as
                // given.
                var shipmentEvent = new GeisShipmentEvent
                {
                    CarrierShipmentId = CarrierShipmentId,
                    NopShipmentId = nopShipmentId ?? geisShipment.ShipmentId,
                    StatusCode = statusCode?.Trim(),
                    EventDesc = description?.Trim(),
                    Location = location,
                    CreatedOnUtc = DateTime.UtcNow
                };

                await _geisShipmentEventRepository.InsertAsync(shipmentEvent);
            }
            catch (Exception exc)
            {
                await _logger.ErrorAsync($"{GeisHelper.LOG_HEADER} Error while adding shipment event for GeisShipment ID {CarrierShipmentId}.", exc);
            }
        }

        /// <summary>
        /// Inserts a ready-made event. A null argument throws; every other failure is logged.
        /// </summary>
        public async Task AddGeisShipmentEventAsync(GeisShipmentEvent shipmentEvent)
        {
            if (shipmentEvent == null)
                throw new ArgumentNullException(nameof(shipmentEvent));

            // Because && binds tighter than ||, an event is dropped either when both code and
            // description are blank or when its CarrierShipmentId is zero or negative. For
            // example, Id 5 with both fields empty is dropped, and Id 0 with a code is dropped
            // too.
            if (string.IsNullOrWhiteSpace(shipmentEvent.StatusCode) && string.IsNullOrWhiteSpace(shipmentEvent.EventDesc)
                || shipmentEvent.CarrierShipmentId <= 0)
                return;

            try
            {
                await _geisShipmentEventRepository.InsertAsync(shipmentEvent);
            }
            catch (Exception exc)
            {
                var id = shipmentEvent.CarrierShipmentId <= 0 ? "unknown" : shipmentEvent.CarrierShipmentId.ToString();
                await _logger.ErrorAsync("Geis Error while adding shipment event for GeisShipment ID " + id + ".", exc);
            }
        }
    }
}
