/*
 * Keeps DPD parcel tracking in step with the stored shipment records, and finds the sender address
 * used for shipments. The status sync reads the store's DPD settings and loads the tracked DPD
 * shipments. For each one it asks the DPD API for the parcel's latest tracking event and records
 * that event when it differs from the last one stored. Events are written through two event-adding
 * overloads; these drop blank events and log insert failures instead of throwing. The sender
 * address comes from the store's shipping origin first, then from the first DPD account the API
 * returns; if neither is complete, an admin notification is raised and a NopException is thrown.
 */
using Fendalia.Plugin.Shipping.DPD.Domain;
using Fendalia.Plugin.Shipping.DPD.Models.DTO;
using Fendalia.Plugin.Shipping.DPD.Models.Enums;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Data;
using Nop.Services.Logging;
using Nop.Services.Stores;
using System.Diagnostics;
using Nop.Services.Configuration;
using Nop.Core;
using Nop.Services.Orders;
using Nop.Services.Shipping;
using Nop.Services.Shipping.Tracking;
using Nop.Services;
using Nop.Services.Messages;
using Nop.Services.Directory;
using Nop.Services.Common;
using Nop.Services.Catalog;
using System.Net.Http;
using Fendalia.Plugin.Shipping.DPD.Models;
using Nop.Core.Domain.Shipping;

namespace Fendalia.Plugin.Shipping.DPD.Services
{
    public class DPDShipmentService : IDPDShipmentService
    {
        #region Ctor

        private readonly IRepository<DPDShipment> _dpdShipmentRepository;
        private readonly IShipmentService _shipmentService;
        private readonly ILogger _logger;
        private readonly ISettingService _settingService;
        private readonly IStoreContext _storeContext;
        private readonly IOrderService _orderService;
        private readonly IDPDApiService _dpdApiService;
        private readonly IRepository<DPDShipmentEvent> _dpdShipmentEventRepository;
        private readonly INotificationService _notificationService;
        private readonly ICountryService _countryService;
        private readonly IAddressService _addressService;

        public DPDShipmentService(IRepository<DPDShipment> dpdShipmentRepository,
            IShipmentService shipmentService,
            ILogger logger,
            ISettingService settingService,
            IStoreContext storeContext,
            IOrderService orderService,
            IDPDApiService dpdApiService,
            IRepository<DPDShipmentEvent> dpdShipmentEventRepository,
            INotificationService notificationService,
            IAddressService addressService,
            ICountryService countryService)
        {
            _dpdShipmentRepository = dpdShipmentRepository;
            _shipmentService = shipmentService;
            _logger = logger;
            _settingService = settingService;
            _storeContext = storeContext;
            _orderService = orderService;
            _dpdApiService = dpdApiService;
            _dpdShipmentEventRepository = dpdShipmentEventRepository;
            _notificationService = notificationService;
            _countryService = countryService;
            _addressService = addressService;
        }

        #endregion

        /// <summary>
        /// Works from the current store's settings and calls the DPD API once per eligible
        /// shipment, one after another. It does nothing when shipping is disabled or when the API
        /// key, client number or GeoApiURL is empty.
        /// </summary>
        public async Task ProccessDPDShipmentStatuses()
        {

            // Get current store
            var store = await _storeContext.GetCurrentStoreAsync();

            // Load settings
            var settings = await _settingService.LoadSettingAsync<DPDSettings>(store.Id);

            if (!settings.ShippingEnabled)
            {
                return;
            }

            // Validate required settings
            if (string.IsNullOrEmpty(settings.ApiKey) ||
                string.IsNullOrEmpty(settings.ClientNumber) ||
                string.IsNullOrEmpty(settings.GeoApiURL))
            {
                await _logger.InformationAsync("DPD: Unable to sync DPD shipment statuses - Api key, Client number or GeoApiUrl is empty.");
                return;
            }

            // Statuses to ignore
            PickupPointStatus[] statusesToIgnore = new[]
            {
                PickupPointStatus.Created,
                PickupPointStatus.LinkedToNopOrder,
                PickupPointStatus.PickedUpByCustomer
            };

            // Start timer
            var stopwatch = Stopwatch.StartNew();
            int updatedCount = 0;

            // The stopwatch and count are logged only when the loop completes; a failed tracking
            // call skips its shipment, and any other exception logs the error without timing.
            try
            {
                // Get relevant DPD shipments
                var dpdShipments = await _dpdShipmentRepository.Table
                   .Where(x =>
                       x.ShipmentId != null &&
                       x.OrderId != null &&
                       !string.IsNullOrEmpty(x.DPDPacketId) &&
                       !statusesToIgnore.Contains(x.Status)
                   )
                   .ToListAsync();

                // The query above excludes shipments in Created, LinkedToNopOrder or
                // PickedUpByCustomer status, and any without a nop shipment id, an order id or a
                // packet id. So each shipment here has a packet number to track.
                foreach (var shipment in dpdShipments)
                {

                    // Fetch Shipment status from the DPD API
                    DPDSingleParcelTrackingResponse parcelStatusResponse;
                    try
                    {
                        parcelStatusResponse = await _dpdApiService.FetchShipmentStatusFromApiAsync(shipment.DPDPacketId);
                    }
                    catch (Exception ex)
                    {
                        await _logger.ErrorAsync($"{nameof(DPDShipmentService)}: Error fetching tracking of shipment {shipment.DPDPacketId}.", ex);
                        continue;
                    }

                    // A response without a parcel number is ignored. The matching record is
                    // searched across the whole loaded list by packet id, so the record updated is
                    // the one whose DPDPacketId equals the number the API reports.
                    if (!string.IsNullOrEmpty(parcelStatusResponse.ParcelInfo?.ParcelNumber))
                    {
                        var parcelNumberFromApi = parcelStatusResponse.ParcelInfo?.ParcelNumber;

                        var correspondingShipment = dpdShipments.FirstOrDefault(s => s.DPDPacketId == parcelNumberFromApi);

                        if (correspondingShipment is not null)
                        {
                            // Only the newest event by CreatedAt is used; an empty or null event
                            // list leaves the shipment untouched.
                            var latestEvent = parcelStatusResponse.ParcelEvents?.OrderByDescending(e => e.CreatedAt).FirstOrDefault();
                            if (latestEvent is not null)
                            {
                                // A missing status becomes an empty string so it can still be
                                // compared with the stored values.
                                var newStatusCode = latestEvent.Status?.StatusCode ?? String.Empty;
                                var newEventDesc = latestEvent.Status?.Description ?? String.Empty;

                                // The newest stored event for this DPD shipment is the baseline.
                                // When there is none, the block below is skipped, so nothing is
                                // recorded or counted for that shipment.
                                var lastEvent = _dpdShipmentEventRepository.Table
                                    .Where(e => e.DPDShipmentId == correspondingShipment.Id)
                                    .OrderByDescending(l => l.CreatedOnUtc)
                                    .FirstOrDefault();


                                if (lastEvent is not null)
                                {
                                    // A new event is stored only when both the code and the
                                    // description differ from the last stored event. Example:
                                    // stored code A with description X, and the API returns code B
                                    // with description X. No event is inserted, yet the code check
                                    // below still counts the shipment as updated.
                                    if (lastEvent.StatusCode != newStatusCode && lastEvent.EventDesc != newEventDesc)
                                    {
                                        var eventEntity = new DPDShipmentEvent
                                        {
                                            DPDShipmentId = correspondingShipment.Id,
                                            NopShipmentId = correspondingShipment.ShipmentId,
                                            EventDesc = newEventDesc,
                                            StatusCode = newStatusCode,
                                            Location = "",
                                            CreatedOnUtc = DateTime.UtcNow
                                        };

                                        await AddDPDShipmentEventAsync(eventEntity);
                                    }

                                    // The carrier's codes map to no stored status, so a shipment
                                    // counts as updated when its carrier status code changes.
                                    if (newStatusCode != lastEvent.StatusCode)
                                    {
                                        // The comparison uses the event loaded before any insert
                                        // above, and the record is saved as loaded, with no field
                                        // changed in this method.
                                        await _dpdShipmentRepository.UpdateAsync(correspondingShipment);
                                        updatedCount++;
                                    }
                                }

                            }
                        }
                    }

                }
                stopwatch.Stop();
                await _logger.InformationAsync($"{nameof(DPDShipmentService)}: Shipment tracking sync finished. Updated {updatedCount} shipment(s) in {stopwatch.Elapsed.TotalSeconds:F2}s.");
            }
            catch (Exception ex)
            {
                await _logger.ErrorAsync($"{nameof(DPDShipmentService)}: Error during shipment tracking sync.", ex);
            }

        }
        #region DPD Shipment Events

        /// <summary>
        /// Records an event by shipment id. When code and description are both blank, or the DPD
        /// shipment id is unknown, nothing is stored; the unknown-id case logs a warning. A null
        /// nopShipmentId is filled from the DPD shipment's ShipmentId, and code and description are
        /// trimmed. Any exception is logged and not rethrown, so callers cannot tell whether the
        /// insert happened.
        /// </summary>
        public async Task AddDPDShipmentEventAsync(
            int dpdShipmentId,
            int? nopShipmentId,
            string? statusCode,
            string? description,
            string? location = "")
        {
            if (string.IsNullOrWhiteSpace(statusCode) && string.IsNullOrWhiteSpace(description))
                return;

            try
            {
                var dpdShipment = await _dpdShipmentRepository.GetByIdAsync(dpdShipmentId);
                if (dpdShipment == null)
                {
                    await _logger.WarningAsync($"[DPD] Attempted to log event for non-existent DPDShipment ID: {dpdShipmentId}");
                    return;
                }

                var newEvent = new DPDShipmentEvent
                {
                    DPDShipmentId = dpdShipmentId,
                    NopShipmentId = nopShipmentId ?? dpdShipment.ShipmentId,
                    StatusCode = statusCode?.Trim(),
                    EventDesc = description?.Trim(),
                    Location = location,
                    CreatedOnUtc = DateTime.UtcNow
                };

                await _dpdShipmentEventRepository.InsertAsync(newEvent);
            }
            catch (Exception ex)
            {
                await _logger.ErrorAsync($"[DPD] Error while adding shipment event for DPDShipment ID {dpdShipmentId}.", ex);
            }
        }
        /// <summary>
        /// Stores a ready-made event as given, with no trimming and no check that the DPD shipment
        /// exists. Null throws ArgumentNullException. An event with blank code and description, or
        /// a DPDShipmentId of zero or less, is dropped silently. Insert errors are logged, not
        /// thrown.
        /// </summary>
        public async Task AddDPDShipmentEventAsync(DPDShipmentEvent shipmentEvent)
        {
            if (shipmentEvent == null)
                throw new ArgumentNullException(nameof(shipmentEvent));

            // Don't log empty or invalid events
            if ((string.IsNullOrWhiteSpace(shipmentEvent.StatusCode) && string.IsNullOrWhiteSpace(shipmentEvent.EventDesc)) ||
                shipmentEvent.DPDShipmentId <= 0)
                return;

            try
            {
                await _dpdShipmentEventRepository.InsertAsync(shipmentEvent);
            }
            catch (Exception ex)
            {
                await _logger.ErrorAsync(
                    $"[DPD] Error while adding shipment event for DPDShipment ID {(shipmentEvent.DPDShipmentId > 0 ? shipmentEvent.DPDShipmentId.ToString() : "unknown")}.",
                    ex);
            }
        }


        /// <summary>
        /// Tries two sources in order and returns the first that passes IsValidSenderAddress. The
        /// first is the address behind the store's ShippingOriginAddressId, looked up only when
        /// that id is positive. The second is an address built from the first DPD account. If
        /// neither qualifies, it logs, shows an admin error and throws, so callers must handle
        /// NopException.
        /// </summary>
        public async Task<Nop.Core.Domain.Common.Address> GetNopDefaultSenderAddressAsync()
        {
            var store = await _storeContext.GetCurrentStoreAsync();
            var shippingSettings = await _settingService.LoadSettingAsync<Nop.Core.Domain.Shipping.ShippingSettings>(store.Id);

            Nop.Core.Domain.Common.Address? nopOriginAddress = null;
            if (shippingSettings?.ShippingOriginAddressId > 0)
                nopOriginAddress = await _addressService.GetAddressByIdAsync(shippingSettings.ShippingOriginAddressId);

            if (IsValidSenderAddress(nopOriginAddress))
                return nopOriginAddress!;

            // An API failure or an empty account list gives null here and leads straight to the
            // error path.
            var dpdAccount = await GetDpdAccountAsync();
            if (dpdAccount != null)
            {
                var dpdFallback = await GetDpdAccountAddress(dpdAccount, store);
                if (IsValidSenderAddress(dpdFallback))
                    return dpdFallback!;
            }

            await _logger.ErrorAsync("Sender address cannot be resolved (NOP ShippingOrigin invalid/missing and DPD account unavailable).");
            _notificationService.ErrorNotification("Sender address is missing. Fill ‘Shipping origin address’ in Settings > Shipping or ensure DPD API returns a complete address.");
            throw new NopException("Sender address cannot be resolved.");
        }

        /// <summary>
        /// An address counts as complete only when city, street, first name, company, phone, postal
        /// code and email are all non-blank and the country id is above zero.
        /// </summary>
        private static bool IsValidSenderAddress(Nop.Core.Domain.Common.Address? a)
        {
            return a != null
                && !string.IsNullOrWhiteSpace(a.City)
                && !string.IsNullOrWhiteSpace(a.Address1)
                && !string.IsNullOrWhiteSpace(a.FirstName)
                && !string.IsNullOrWhiteSpace(a.Company)
                && !string.IsNullOrWhiteSpace(a.PhoneNumber)
                && !string.IsNullOrWhiteSpace(a.ZipPostalCode)
                && !string.IsNullOrWhiteSpace(a.Email)
                && (a.CountryId ?? 0) > 0;
        }

        /// <summary>
        /// Maps the account's address and info onto a nop Address without saving it; returns null
        /// when either part is missing.
        /// </summary>
        private async Task<Nop.Core.Domain.Common.Address?> GetDpdAccountAddress(DPDGetAccountResponse dpdAccount, Nop.Core.Domain.Stores.Store store)
        {
            if (dpdAccount?.address == null || dpdAccount.info == null)
                return null;

            var isoAlpha = dpdAccount.address.country?.isoAlpha3;
            var country = !string.IsNullOrWhiteSpace(isoAlpha)
                ? await _countryService.GetCountryByThreeLetterIsoCodeAsync(isoAlpha)
                : null;

            // The country is looked up by the three-letter ISO code, then by the two-letter code
            // CZ when that code is absent or unknown. If both lookups fail, CountryId becomes 0
            // and the address fails validation.
            country ??= await _countryService.GetCountryByTwoLetterIsoCodeAsync("CZ");

            // Email has no fallback, so an account without a contact email gives an address that
            // fails validation.
            var email = dpdAccount.info.contact?.email;

            // Person, company and phone fall back to the store's name, company name and phone, and
            // person and company then fall back to fixed defaults. City, street and postal code
            // come only from the account.
            return new Nop.Core.Domain.Common.Address
            {
                City = dpdAccount.address.city,
                Address1 = dpdAccount.address.street,
                FirstName = dpdAccount.info.contact?.person ?? store?.Name ?? "Sender",
                Company = dpdAccount.info.name1 ?? store?.CompanyName ?? "Company",
                PhoneNumber = dpdAccount.info.contact?.phone ?? store?.CompanyPhoneNumber,
                Email = email,
                ZipPostalCode = dpdAccount.address.postalCode,
                CountryId = country?.Id ?? 0
            };
        }

        /// <summary>
        /// Returns the first account or null. Empty responses are logged. Exceptions are logged and
        /// also shown to the admin as a parcel-not-created error, and never propagate.
        /// </summary>
        private async Task<DPDGetAccountResponse?> GetDpdAccountAsync()
        {
            try
            {
                var accounts = await _dpdApiService.GetDpdAccountsAsync();
                if (accounts == null || !accounts.Any())
                {
                    await _logger.ErrorAsync("DPD GeoAPI – empty accounts response.");
                    return null;
                }

                return accounts.First();
            }
            catch (Exception ex)
            {
                await _logger.ErrorAsync("DPD GeoAPI – error getting account info", ex);
                _notificationService.ErrorNotification("Error getting DPD Account info. Parcel was not created: " + ex.Message);
                return null;
            }
        }

        #endregion

    }
}
