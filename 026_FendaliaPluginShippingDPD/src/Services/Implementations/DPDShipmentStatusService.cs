/*
 * Syncs DPD shipment tracking into a local event log and records shipment events.
 * ProccessDPDShipmentStatuses loads the current store's DPD settings and stops early when shipping
 * is off or credentials are blank. For each trackable shipment it asks the DPD API for tracking,
 * takes the newest parcel event and compares it with the newest stored event for that shipment. A
 * differing code or description is stored through the event-object overload of
 * AddDPDShipmentEventAsync, and a changed code also writes the shipment back and counts it.
 * GetLastEventsByShipmentIdsAsync returns the newest stored event for each requested shipment id.
 */
using Fendalia.Nop.Shipping.Services.Interfaces;
using Fendalia.Plugin.Shipping.DPD.Api.DTO;
using Fendalia.Plugin.Shipping.DPD.Core.Domain;
using Fendalia.Plugin.Shipping.DPD.Core.Enums;
using Fendalia.Plugin.Shipping.DPD.Infrastructure.Settings;
using Fendalia.Plugin.Shipping.DPD.Services.Interfaces;
using Nop.Core;
using Nop.Data;
using Nop.Services.Configuration;
using Nop.Services.Logging;
using System.Diagnostics;

namespace Fendalia.Plugin.Shipping.DPD.Services.Implementations
{
    public class DPDShipmentStatusService : IDPDShipmentStatusService, ICarrierShipmentEventService<DPDShipmentEvent>
    {
        private readonly IRepository<DPDShipment> _dpdShipmentRepository;
        private readonly IRepository<DPDShipmentEvent> _dpdShipmentEventRepository;
        private readonly IDPDApiService _dpdApiService;
        private readonly ILogger _logger;
        private readonly ISettingService _settingService;
        private readonly IStoreContext _storeContext;

        public DPDShipmentStatusService(
            IRepository<DPDShipment> dpdShipmentRepository,
            IRepository<DPDShipmentEvent> dpdShipmentEventRepository,
            IDPDApiService dpdApiService,
            ILogger logger,
            ISettingService settingService,
            IStoreContext storeContext)
        {
            _dpdShipmentRepository = dpdShipmentRepository;
            _dpdShipmentEventRepository = dpdShipmentEventRepository;
            _dpdApiService = dpdApiService;
            _logger = logger;
            _settingService = settingService;
            _storeContext = storeContext;
        }

        public async Task ProccessDPDShipmentStatuses() {
            var store = await _storeContext.GetCurrentStoreAsync();

            // Settings are loaded per store, so the sync runs with whichever store the current
            // context resolves to.
            var dpdSettings = await _settingService.LoadSettingAsync<DPDSettings>(store.Id);

            if (!dpdSettings.ShippingEnabled) 
            {
                return;
            }

            // All three values are needed before any API call; a missing one is logged as
            // information, not as an error, and the run ends without touching any shipment.
            if (string.IsNullOrEmpty(dpdSettings.ApiKey) ||
                string.IsNullOrEmpty(dpdSettings.ClientNumber) ||
                string.IsNullOrEmpty(dpdSettings.GeoApiURL)) 
            {
                await _logger.InformationAsync(
                $"DPD: Unable to sync DPD shipment statuses - Api key, Client number or GeoApiUrl is empty.");

                return; 
            }

            // Shipments in these statuses are excluded by the query below and are never sent to
            // the tracking API.
            var statusesToIgnore = new[]
            {
                PickupPointStatus.Created,
                PickupPointStatus.LinkedToNopOrder,
                PickupPointStatus.PickedUpByCustomer
            };

            var sw = Stopwatch.StartNew();
            int updatedCount = 0;

            // A failed tracking call skips only its shipment; any other exception ends the run and
            // is only logged, never rethrown.
            try 
            {
                // Get shipments that are still trackable
                var dpdShipments = await _dpdShipmentRepository.Table
                    .Where(x => x.ShipmentId != null 
                        && x.OrderId != null 
                        && !string.IsNullOrEmpty(x.CarrierShipmentId) 
                        && !statusesToIgnore.Contains(x.Status))
                    .ToListAsync();

                foreach (var dpdShipment in dpdShipments)
                {
                    DPDSingleParcelTrackingResponse latest;
                    try
                    {
                        latest = await _dpdApiService.FetchShipmentStatusFromApiAsync(
                            dpdShipment.CarrierShipmentId);
                    }
                    catch (Exception ex)
                    {
                        await _logger.ErrorAsync($"{nameof(DPDShipmentStatusService)}: Error fetching tracking of shipment {dpdShipment.CarrierShipmentId}.", ex);
                        continue;
                    }

                    // A response without a parcel number is treated as having no usable tracking,
                    // and the shipment is skipped without logging.
                    var parcelNumber = latest.ParcelInfo?.ParcelNumber;
                    if (string.IsNullOrEmpty(parcelNumber)) continue;

                    var shipment = dpdShipment;

                    // Only the newest carrier event by CreatedAt matters; a null or empty event
                    // list gives null and the shipment is skipped.
                    var latestEvent = latest.ParcelEvents?
                        .OrderByDescending(e => e.CreatedAt)
                        .FirstOrDefault();
                    
                    if (latestEvent == null) continue;

                    // Missing status parts become empty strings so the comparisons below treat
                    // them as values; for example, a stored null description against a new empty
                    // one counts as changed.
                    string newStatusCode = latestEvent.Status?.StatusCode ?? string.Empty;
                    string newDesc = latestEvent.Status?.Description ?? string.Empty;

                    // Stored events point to the local DPDShipment Id, not to the carrier's
                    // shipment number, so the lookup uses shipment.Id.
                    var lastLoggedEvent = _dpdShipmentEventRepository.Table
                    .Where(e => e.CarrierShipmentId == shipment.Id)
                    .OrderByDescending(l => l.CreatedOnUtc)
                    .FirstOrDefault();

                    // A shipment with no stored event is skipped, so this sync only extends
                    // histories that already have at least one event.
                    if (lastLoggedEvent == null) continue;

                    // Example: a stored DEL / "Delivered" and a new DEL / "Delivered to neighbour"
                    // adds an event, but because the code matches, the shipment is not counted as
                    // updated below.
                    if (lastLoggedEvent.StatusCode != newStatusCode || lastLoggedEvent.EventDesc != newDesc)
                    {
                        // Location stays empty because nothing in the tracking response is read
                        // for it, and the timestamp is the sync time rather than the carrier's
                        // event time.
                        var newEvent = new DPDShipmentEvent
                        {
                            CarrierShipmentId = shipment.Id,
                            NopShipmentId = shipment.ShipmentId,
                            EventDesc = newDesc,
                            StatusCode = newStatusCode,
                            Location = "",
                            CreatedOnUtc = DateTime.UtcNow
                        };
                        await AddDPDShipmentEventAsync(newEvent);
                    }
                        
                    // The carrier's codes map to no stored status, so a shipment counts as updated
                    // when its carrier status code changes.
                    if (newStatusCode != lastLoggedEvent.StatusCode)
                    {
                        await _dpdShipmentRepository.UpdateAsync(shipment);
                        updatedCount++;
                    }
                }

                // The count and elapsed time are logged only when the loop completes; an exception
                // skips this summary.
                sw.Stop();
                await _logger.InformationAsync(
                $"{nameof(DPDShipmentStatusService)}: " +
                $"Shipment tracking sync finished. Updated {updatedCount} shipment(s) in {sw.Elapsed.TotalSeconds:F2}s."
                );
            }
            catch (Exception ex)
            {
                await _logger.ErrorAsync($"{nameof(DPDShipmentStatusService)}: Error during shipment tracking sync.", ex);
            }
        }

        /// <summary>
        /// Adds an event by shipment id after checking that the DPDShipment exists. A missing
        /// nopShipmentId falls back to the shipment's own ShipmentId, the code and description are
        /// trimmed, and any failure is logged instead of thrown.
        /// </summary>
        public async Task AddDPDShipmentEventAsync(int CarrierShipmentId,
                                                    int? nopShipmentId,
                                                    string statusCode,
                                                    string description,
                                                    string location = ""){
            // An event with neither a code nor a description carries nothing and is dropped before
            // any database access.
            if (string.IsNullOrWhiteSpace(statusCode) && string.IsNullOrWhiteSpace(description)) return;

            try{
                var dpdShipment = await _dpdShipmentRepository.GetByIdAsync(CarrierShipmentId);
                if (dpdShipment == null){
                    await _logger.WarningAsync(
                        $"[DPD] Attempted to log event for non-existent DPDShipment ID: {CarrierShipmentId}");
                    return;
                }

                var dpdShipmentEvent = new DPDShipmentEvent{
                    CarrierShipmentId = CarrierShipmentId,
                    NopShipmentId = nopShipmentId ?? dpdShipment.ShipmentId,
                    StatusCode = statusCode?.Trim(),
                    EventDesc = description?.Trim(),
                    Location = location,
                    CreatedOnUtc = DateTime.UtcNow
                };

                await _dpdShipmentEventRepository.InsertAsync(dpdShipmentEvent);
            }
            catch (Exception ex){
                await _logger.ErrorAsync(
                    $"[DPD] Error while adding shipment event for DPDShipment ID {CarrierShipmentId}.", ex);
            }
        }

        /// <summary>
        /// Inserts a prepared event as given. A null argument throws, while a blank code and
        /// description or a non-positive shipment id returns silently. Unlike the id overload, it
        /// does not look up the shipment or trim values.
        /// </summary>
        public async Task AddDPDShipmentEventAsync(DPDShipmentEvent shipmentEvent) {
            
            if (shipmentEvent == null) throw new ArgumentNullException(nameof(shipmentEvent));
            
            if ((string.IsNullOrWhiteSpace(shipmentEvent.StatusCode) &&
                 string.IsNullOrWhiteSpace(shipmentEvent.EventDesc)) ||
                shipmentEvent.CarrierShipmentId <= 0){
                return;
            }

            try{
                await _dpdShipmentEventRepository.InsertAsync(shipmentEvent);
            }
            catch (Exception ex){
                await _logger.ErrorAsync($"[DPD] Error while adding shipment event for DPDShipment ID {(shipmentEvent.CarrierShipmentId > 0 ? shipmentEvent.CarrierShipmentId.ToString() : "unknown")}.", ex);
            }
        }

        /// <summary>
        /// Null or empty input returns an empty dictionary without querying.
        /// </summary>
        public async Task<IDictionary<int, DPDShipmentEvent>> GetLastEventsByShipmentIdsAsync(List<int> shipmentIds){
            if (shipmentIds == null || shipmentIds.Count == 0){
                return new Dictionary<int, DPDShipmentEvent>();
            }

            var events = await _dpdShipmentEventRepository.Table
                .Where(e => shipmentIds.Contains(e.CarrierShipmentId))
                .OrderByDescending(e => e.CreatedOnUtc)
                .ToListAsync();

            // Rows are already newest first, and in-memory grouping keeps that order within each
            // group, so First is the latest event. For example, events for id 5 at 10:00 and 11:00
            // keep the 11:00 one. Ids with no events get no key.
            var lastEventsByShipmentId = events
                .GroupBy(e => e.CarrierShipmentId)
                .ToDictionary(g => g.Key, g => g.First());

            return lastEventsByShipmentId;
        }
    }
}
