/*
 * Serves the admin side of DPD shipments for nopCommerce orders: it resolves a complete sender
 * address, builds the editable shipment model for an order, saves the edited form back into the
 * latest DPDShipment row, and fetches a label PDF. Sender resolution tries the store's shipping
 * origin address first and falls back to the first account returned by the DPD API, throwing
 * NopException if neither passes the same completeness check. The model and save paths share the
 * DPDShipment table: dimensions are read through ToMillimeters for display and written back
 * through ToMeters, and form numbers are normalized by fl before invariant-culture parsing. Label
 * generation needs DPD settings for the active store scope, a DPDShipment past the Created and
 * LinkedToNopOrder states, and a tracking number on the nop shipment.
 */
using Fendalia.Nop.Shipping.Helpers;
using Fendalia.Nop.Shipping.Presentation.Models;
using Fendalia.Plugin.Shipping.DPD.Api.DTO;
using Fendalia.Plugin.Shipping.DPD.Core.Domain;
using Fendalia.Plugin.Shipping.DPD.Core.Enums;
using Fendalia.Plugin.Shipping.DPD.Infrastructure.Settings;
using Fendalia.Plugin.Shipping.DPD.Presentation.Models;
using Fendalia.Plugin.Shipping.DPD.Services.Helpers;
using Fendalia.Plugin.Shipping.DPD.Services.Interfaces;
using Microsoft.AspNetCore.Http;
using Nop.Core;
using Nop.Core.Domain.Common;
using Address = Nop.Core.Domain.Common.Address;
using Country = Nop.Core.Domain.Directory.Country;
using Customer = Nop.Core.Domain.Customers.Customer;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Shipping;
using Nop.Data;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Customers;
using Nop.Services.Directory;
using Nop.Services.Logging;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Services.Shipping;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace Fendalia.Plugin.Shipping.DPD.Services.Implementations
{
    public class DPDShipmentAdminService : IDPDShipmentAdminService
    {
        /// <summary>
        /// The plugin's own DPD shipment rows, looked up by OrderId; read when preparing the model
        /// and labels, and updated on save.
        /// </summary>
        private readonly IRepository<DPDShipment> _dpdShipmentRepository;
        private readonly IShipmentService _shipmentService;
        private readonly ILogger _logger;
        private readonly ISettingService _settingService;
        private readonly IStoreContext _storeContext;
        private readonly IOrderService _orderService;
        private readonly IDPDApiService _dpdApiService;
        private readonly INotificationService _notificationService;
        private readonly ICountryService _countryService;
        private readonly IAddressService _addressService;
        private readonly IDPDShippingOptionService _dpdShippingOptionService;
        private readonly ICustomerService _customerService;

        public DPDShipmentAdminService(
            IRepository<DPDShipment> dpdShipmentRepository,
            IShipmentService shipmentService,
            ILogger logger,
            ISettingService settingService,
            IStoreContext storeContext,
            IOrderService orderService,
            IDPDApiService dpdApiService,
            INotificationService notificationService,
            ICountryService countryService,
            IAddressService addressService,
            IDPDShippingOptionService dpdShippingOptionService,
            ICustomerService customerService)
        {
            _dpdShipmentRepository = dpdShipmentRepository;
            _shipmentService = shipmentService;
            _logger = logger;
            _settingService = settingService;
            _storeContext = storeContext;
            _orderService = orderService;
            _dpdApiService = dpdApiService;
            _notificationService = notificationService;
            _countryService = countryService;
            _addressService = addressService;
            _dpdShippingOptionService = dpdShippingOptionService;
            _customerService = customerService;
        }

        /// <summary>
        /// Returns the first candidate that passes IsValidSenderAddress: the store's configured
        /// shipping origin, then the address built from the first DPD account. When both fail it
        /// logs, queues an error notification and throws NopException, so callers get either a
        /// complete address or an exception, never null.
        /// </summary>
        public async Task<Address> GetNopDefaultSenderAddressAsync()
        {
            global::Nop.Core.Domain.Stores.Store store = await _storeContext.GetCurrentStoreAsync();
            // Settings are loaded for the current store's Id, so each store can have its own
            // origin address.
            ShippingSettings shippingSettings = await _settingService.LoadSettingAsync<ShippingSettings>(store.Id);

            Address senderAddress = null;

            // A zero or missing ShippingOriginAddressId skips the lookup and leaves senderAddress
            // null, which fails validation below.
            if (shippingSettings?.ShippingOriginAddressId > 0)
            {
                senderAddress = await _addressService.GetAddressByIdAsync(shippingSettings.ShippingOriginAddressId);
            }

            if (IsValidSenderAddress(senderAddress))
            {
                return senderAddress;
            }

            // GetDpdAccountAsync catches API errors and returns null, so a failed call ends in the
            // same exception path as an unusable account.
            DPDGetAccountResponse dpdAccount = await GetDpdAccountAsync();

            if (dpdAccount != null)
            {
                Address dpdAccountAddress = await GetDpdAccountAddress(dpdAccount, store);

                if (IsValidSenderAddress(dpdAccountAddress))
                {
                    return dpdAccountAddress;
                }
            }

            await _logger.ErrorAsync("Sender address cannot be resolved (NOP ShippingOrigin invalid/missing and DPD account unavailable).");
            _notificationService.ErrorNotification(
                "Sender address is missing. Fill ‘Shipping origin address’ in Settings > Shipping or ensure DPD API returns a complete address.",
                true);
            throw new NopException("Sender address cannot be resolved.");
        }

        /// <summary>
        /// City, street, first name, company, phone, postal code and email must all be non-blank
        /// and CountryId must be positive; LastName is not checked, and a single missing email
        /// makes an otherwise full address invalid.
        /// </summary>
        private static bool IsValidSenderAddress(Address a)
        {
            return a is not null
                && !string.IsNullOrWhiteSpace(a.City)
                && !string.IsNullOrWhiteSpace(a.Address1)
                && !string.IsNullOrWhiteSpace(a.FirstName)
                && !string.IsNullOrWhiteSpace(a.Company)
                && !string.IsNullOrWhiteSpace(a.PhoneNumber)
                && !string.IsNullOrWhiteSpace(a.ZipPostalCode)
                && !string.IsNullOrWhiteSpace(a.Email)
                && a.CountryId is > 0;
        }

        private async Task<Address> GetDpdAccountAddress(DPDGetAccountResponse dpdAccount, global::Nop.Core.Domain.Stores.Store store)
        {
            // Both the address and the info block are needed; without either there is nothing to
            // build and the caller falls through to its error path.
            if (dpdAccount?.address == null || dpdAccount.info == null)
            {
                return null;
            }

            const string defaultTwoLetterIsoCode = "CZ";
            
            // The country is matched by the account's three-letter ISO code; when that is blank or
            // not found, the country with two-letter code CZ is used, and if that is also absent
            // CountryId becomes 0 and validation fails.
            string isoAlpha3 = dpdAccount.address.country?.isoAlpha3;
            Country country = !string.IsNullOrWhiteSpace(isoAlpha3)
                ? await _countryService.GetCountryByThreeLetterIsoCodeAsync(isoAlpha3)
                : null;

            country ??= await _countryService.GetCountryByTwoLetterIsoCodeAsync(defaultTwoLetterIsoCode);
            
            string personEmail = dpdAccount.info.contact?.email;

            // Missing contact fields fall back to store data: person to the store name, then
            // "Sender"; name1 to the company name, then "Company"; phone to the store phone.
            // Email, city, street and postal code have no fallback, so a missing contact email
            // leaves the address invalid.
            Address senderAddress = new Address
            {
                City = dpdAccount.address.city,
                Address1 = dpdAccount.address.street,
                FirstName = dpdAccount.info.contact?.person ?? store?.Name ?? "Sender",
                Company = dpdAccount.info.name1 ?? store?.CompanyName ?? "Company",
                PhoneNumber = dpdAccount.info.contact?.phone ?? store?.CompanyPhoneNumber,
                Email = personEmail,
                ZipPostalCode = dpdAccount.address.postalCode,
                CountryId = country?.Id ?? 0
            };
            return senderAddress;
        }

        private async Task<DPDGetAccountResponse> GetDpdAccountAsync()
        {
            try
            {
                // Only the first account is used when the API returns several. A null or empty
                // list is logged and yields null without a notification, while an exception also
                // shows an error notification.
                List<DPDGetAccountResponse> dpdAccounts = await _dpdApiService.GetDpdAccountsAsync();
                if (dpdAccounts == null || !dpdAccounts.Any())
                {
                    await _logger.ErrorAsync("DPD GeoAPI – empty accounts response.");
                    return null;
                }

                return dpdAccounts.First();
            }
            catch (Exception ex)
            {
                await _logger.ErrorAsync("DPD GeoAPI – error getting account info", ex);
                _notificationService.ErrorNotification($"Error getting DPD Account info. Parcel was not created: {ex.Message}", true);
                return null;
            }
        }
        
        /// <summary>
        /// Returns null for orders not shipped by a DPD method, so the caller can omit the DPD
        /// block. For DPD orders, a missing shipment, order or customer throws NopException
        /// instead.
        /// </summary>
        public async Task<DPDShipmentModel> PrepareAdminShipmentConfigurationAsync(int orderId)
        {
            if (!await _dpdShippingOptionService.IsDPDShippingMethodByOrderIdAsync(orderId))
            {
                return null;
            }

            // Only rows in LinkedToNopOrder status count, and the newest by CreatedOnUtc wins when
            // several exist.
            DPDShipment shipment = await _dpdShipmentRepository.Table
                .Where(x => x.OrderId == orderId && x.Status == PickupPointStatus.LinkedToNopOrder)
                .OrderByDescending(x => x.CreatedOnUtc)
                .FirstOrDefaultAsync();

            if (shipment is null)
            {
                throw new NopException("Zásilka DPD nenalezena.");
            }

            global::Nop.Core.Domain.Stores.Store store = await _storeContext.GetCurrentStoreAsync();
            Order order = await _orderService.GetOrderByIdAsync(orderId);
            if (order is null)
            {
                throw new NopException("Objednávka nenalezena.");
            }

            Customer customer = await _customerService.GetCustomerByIdAsync(order.CustomerId);
            if (customer is null)
            {
                throw new NopException("Zákazník nenalezen.");
            }

            // Recipient name, phone and email come from ShippingContactHelper rather than from the
            // pickup point row.
            ShippingContactModel contact = await ShippingContactHelper.ResolveAsync(order, customer, _addressService);
            string firstName = contact.FirstName;
            string lastName = contact.LastName;
            string phone = contact.Phone;
            string email = contact.Email;

            // Stored dimensions are converted with ToMillimeters for the form;
            // SaveDpdShipmentDataAsync applies ToMeters to the posted values before storing them.
            PackageDimensions packageDimensions = ShippingDimensionHelper.ToMillimeters(
                new PackageDimensions
                {
                    Height = shipment.Height,
                    Width = shipment.Width,
                    Length = shipment.Length
                });
            
            return new DPDShipmentModel
            {
                OrderId = orderId,
                DPDCompanyName = store.CompanyName,
                DPDRecipientName = $"{firstName} {lastName}",
                DPDPickupPointId = shipment.PickupPointId,
                DPDPickupPointAddress = $"{shipment.Street}, {shipment.City}, {shipment.Zip}",
                DPDPhone = phone,
                DPDEmail = email,
                DPDEshopId = store.Id.ToString(),
                DPDShippingPrice = Math.Round(shipment.ShippingPrice, 2),
                DPDCurrency =  shipment.Currency ?? order.CustomerCurrencyCode,
                DPDUseCashOnDelivery = shipment.UseCashOnDelivery,
                DPDCashOnDeliveryAmount = Math.Round(shipment.CashOnDeliveryAmount > 0 ? shipment.CashOnDeliveryAmount : order.OrderTotal, 2),
                DPDWeight = shipment.Weight,
                DPDSpecifyDimensions = shipment.SpecifyDimensions,
                DPDLength = packageDimensions.Length,
                DPDWidth = packageDimensions.Width,
                DPDHeight = packageDimensions.Height,
                DPDNote = shipment.Note
            };
        }
        
        /// <summary>
        /// Copies the admin form onto the order's DPDShipment with the highest Id, with no status
        /// filter, and saves it. A null form throws ArgumentNullException and a missing row throws
        /// NopException.
        /// </summary>
        public async Task SaveDpdShipmentDataAsync(int orderId, IFormCollection form)
        {
            if (form == null) throw new ArgumentNullException(nameof(form));

            string note = form["DPDNote"].FirstOrDefault();
            string currency = form["DPDCurrency"].FirstOrDefault();
            // Missing or unparsable checkbox values give false rather than an error.
            bool useCod = bool.TryParse(form["DPDUseCashOnDelivery"].FirstOrDefault(), out bool b) && b;
            bool specifyDims = bool.TryParse(form["DPDSpecifyDimensions"].FirstOrDefault(), out bool b1) && b1;

            // Each number passes through fl first, so a comma decimal separator parses under the
            // invariant culture: "12,5" becomes "12.5" and then 12.5. Missing or unparsable fields
            // become 0 and are stored as 0, overwriting any earlier value.
            decimal shippingPrice = decimal.TryParse(fl(form["DPDShippingPrice"].FirstOrDefault()), NumberStyles.Any, CultureInfo.InvariantCulture, out decimal d) ? d : 0m;
            decimal codAmount = decimal.TryParse(fl(form["DPDCashOnDeliveryAmount"].FirstOrDefault()), NumberStyles.Any, CultureInfo.InvariantCulture, out decimal d2) ? d2 : 0m;
            decimal weight = decimal.TryParse(fl(form["DPDWeight"].FirstOrDefault()), NumberStyles.Any, CultureInfo.InvariantCulture, out decimal d3) ? d3 : 0m;
            decimal height = decimal.TryParse(fl(form["DPDHeight"].FirstOrDefault()), NumberStyles.Any, CultureInfo.InvariantCulture, out decimal d4) ? d4 : 0m;
            decimal width = decimal.TryParse(fl(form["DPDWidth"].FirstOrDefault()), NumberStyles.Any, CultureInfo.InvariantCulture, out decimal d5) ? d5 : 0m;
            decimal length = decimal.TryParse(fl(form["DPDLength"].FirstOrDefault()), NumberStyles.Any, CultureInfo.InvariantCulture, out decimal d6) ? d6 : 0m;

            DPDShipment dbShipment = await _dpdShipmentRepository.Table
                .Where(p => p.OrderId == orderId)
                .OrderByDescending(s => s.Id)
                .FirstOrDefaultAsync();

            if (dbShipment is null)
                throw new NopException("DPD shipment for this order was not found.");
            
            // Converted with ToMeters before being written to Height, Width and Length, paired
            // with the ToMillimeters read in PrepareAdminShipmentConfigurationAsync.
            PackageDimensions packageDimensionsInMm = ShippingDimensionHelper.ToMeters(
                new PackageDimensions
                {
                    Length = length,
                    Width = width,
                    Height = height
                });
        
            dbShipment.Note = note;
            dbShipment.ShippingPrice = shippingPrice;
            dbShipment.Currency = currency;
            dbShipment.UseCashOnDelivery = useCod;
            dbShipment.CashOnDeliveryAmount = codAmount;
            dbShipment.Weight = weight;
            dbShipment.SpecifyDimensions = specifyDims;
            dbShipment.Height = packageDimensionsInMm.Height;
            dbShipment.Width = packageDimensionsInMm.Width;
            dbShipment.Length = packageDimensionsInMm.Length;

            // Every assigned field is overwritten, including Currency and Note, which become null
            // when the form lacks them.
            await _dpdShipmentRepository.UpdateAsync(dbShipment, true);
        }

        /// <summary>
        /// Success is set only when the DPD API returns non-empty label bytes.
        /// FallbackToDefaultPackagingSlip is set only when the GeoApiURL, ApiKey or ClientNumber
        /// setting is empty; every other failure returns a result with both flags false.
        /// </summary>
        public async Task<PrintLabelResult> GenerateLabelPdfAsync(int shipmentId)
        {
            var result = new PrintLabelResult();

            Shipment shipment = await _shipmentService.GetShipmentByIdAsync(shipmentId);
            if (shipment is null)
                return result;

            // Settings come from the active store scope configuration, not from the current store
            // as in GetNopDefaultSenderAddressAsync.
            int storeScopeConfiguration = await _storeContext.GetActiveStoreScopeConfigurationAsync();
            DPDSettings dpdSettings = await _settingService.LoadSettingAsync<DPDSettings>(storeScopeConfiguration);

            if (string.IsNullOrEmpty(dpdSettings.GeoApiURL) || string.IsNullOrEmpty(dpdSettings.ApiKey) || string.IsNullOrEmpty(dpdSettings.ClientNumber))
            {
                result.FallbackToDefaultPackagingSlip = true;
                return result;
            }

            // Only a row whose status is neither Created nor LinkedToNopOrder is eligible, and the
            // newest by Id is taken.
            DPDShipment dpdShipment = await _dpdShipmentRepository.Table
                .Where(s => 
                    s.OrderId == shipment.OrderId 
                    && s.Status != PickupPointStatus.Created 
                    && s.Status != PickupPointStatus.LinkedToNopOrder)
                .OrderByDescending(s => s.Id)
                .FirstOrDefaultAsync();

            if (dpdShipment == null || string.IsNullOrEmpty(dpdShipment.CarrierShipmentId) || string.IsNullOrEmpty(shipment.TrackingNumber))
            {
                return result;
            }

            // The label is requested by the nop shipment's tracking number; CarrierShipmentId is
            // only checked for presence.
            byte[] labelBytes = await _dpdApiService.GenerateLabelPdfAsync(shipment.TrackingNumber);
            if (labelBytes == null || labelBytes.Length == 0)
                return result;

            result.Success = true;
            result.LabelBytes = labelBytes;
            return result;
        }
        
        /// <summary>
        /// Turns commas into dots and null into an empty string, so TryParse never receives null;
        /// an empty string fails parsing and callers fall back to 0.
        /// </summary>
        internal static string fl(string input)
        {
            return input?.Replace(',', '.') ?? String.Empty;
        }
    }
}
