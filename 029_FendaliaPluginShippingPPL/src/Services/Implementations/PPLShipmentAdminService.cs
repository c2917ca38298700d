/*
 * Resolves PPL shipment data for the nopCommerce admin. It works from PPLShipment rows keyed by
 * order id, where an order can have several rows and each method picks the newest match. The
 * sender address comes from the store's shipping origin, or else from the default address of the
 * PPL account merged with that origin. The configuration screen reads the newest row in status
 * LinkedToNopOrder, and saving the form writes back to the newest row of any status. Label
 * generation needs a row that has moved past Created and LinkedToNopOrder and already holds a
 * carrier shipment id and a batch id.
 */
using System.Globalization;
using Fendalia.Nop.Shipping.Helpers;
using Fendalia.Plugin.Shipping.PPL.Api.DTOs;
using Fendalia.Plugin.Shipping.PPL.Core.Domain;
using Fendalia.Plugin.Shipping.PPL.Core.Enums;
using Fendalia.Plugin.Shipping.PPL.Infrastructure.Settings;
using Fendalia.Plugin.Shipping.PPL.Presentation.Models;
using Fendalia.Plugin.Shipping.PPL.Services.Helpers;
using Fendalia.Plugin.Shipping.PPL.Services.Interfaces;
using Microsoft.AspNetCore.Http;
using Nop.Core;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Messages;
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
using Nop.Web.Areas.Admin.Models.Orders;

namespace Fendalia.Plugin.Shipping.PPL.Services.Implementations;

/// <summary>
/// Provides functionality for managing PPL shipments in the admin area, including shipment configuration preparation,
/// data saving, and label generation. Integrates with Nop.Backend services, repositories, and logging for seamless
/// shipment management.
/// </summary>
public class PPLShipmentAdminService : IPPLShipmentAdminService
{
    /// <summary>
    /// PPL rows for orders; an order may have several, so every query here orders descending and
    /// takes the first.
    /// </summary>
    private readonly IRepository<PPLShipment> _pplShipmentRepository;
    private readonly IShipmentService _shipmentService;
    private readonly ILogger _logger;
    private readonly ISettingService _settingService;
    private readonly IStoreContext _storeContext;
    private readonly IOrderService _orderService;
    private readonly IPPLApiService _pplApiService;
    private readonly INotificationService _notificationService;
    private readonly IAddressService _addressService;
    private readonly IEmailAccountService _emailAccountService;
    private readonly ICountryService _countryService;
    private readonly ICustomerService _customerService;
    private readonly IPPLShippingOptionService _pplShippingOptionService;

    /// <summary>
    /// Initializes a new instance of the <see cref="PPLShipmentAdminService"/> class.
    /// </summary>
    public PPLShipmentAdminService(
        IRepository<PPLShipment> pplShipmentRepository,
        IShipmentService shipmentService,
        ILogger logger,
        ISettingService settingService,
        IStoreContext storeContext,
        IOrderService orderService,
        IPPLApiService pplApiService,
        INotificationService notificationService,
        IAddressService addressService,
        IEmailAccountService emailAccountService,
        ICountryService countryService,
        ICustomerService customerService,
        IPPLShippingOptionService pplShippingOptionService)
    {
        _pplShipmentRepository = pplShipmentRepository;
        _shipmentService = shipmentService;
        _logger = logger;
        _settingService = settingService;
        _storeContext = storeContext;
        _orderService = orderService;
        _pplApiService = pplApiService;
        _notificationService = notificationService;
        _addressService = addressService;
        _emailAccountService = emailAccountService;
        _countryService = countryService;
        _customerService = customerService;
        _pplShippingOptionService = pplShippingOptionService;
    }
    
    /// <summary>
    /// Gets a sender Nop.Backend address used as origin when preparing the PPL shipment.
    /// </summary>
    public async Task<Address> GetNopDefaultSenderAddressAsync()
    {
        // Shipping settings are loaded for the current store's id, so each store can have its own
        // origin address.
        var store   = await _storeContext.GetCurrentStoreAsync();
        var shippingSettings = await _settingService.LoadSettingAsync<ShippingSettings>(store.Id);

        // Stays null when no origin address id is configured; a null or zero id makes the
        // comparison false and skips the lookup.
        Address nopSenderAddress = null;
        if (shippingSettings?.ShippingOriginAddressId > 0)
        {
            nopSenderAddress = await _addressService.GetAddressByIdAsync(shippingSettings.ShippingOriginAddressId);
        }
        // The origin address is used only if all eight required fields are filled; otherwise it is
        // still passed on below to fill gaps in the PPL account address.
        if (IsValidSenderAddress(nopSenderAddress))
        {
            return nopSenderAddress;
        }

        // Fallback: the PPL account's default address, which is null when the API fails, returns
        // nothing or has no default entry.
        var pplAddress = await GetPplAccountAsync();
        if (pplAddress != null)
        {
            var pplAccountAddress = await GetPplAccountAddress(pplAddress, nopSenderAddress, store);
            if (IsValidSenderAddress(pplAccountAddress))
            {
                return pplAccountAddress;
            }
        }
        
        // Both sources failed. The error is logged and shown to the admin as a persisted
        // notification, and then the exception is thrown, so callers must expect it.
        await _logger.ErrorAsync("Sender address cannot be resolved (NOP ShippingOrigin invalid/missing and PPL account unavailable).");
        _notificationService.ErrorNotification("Sender address is missing. Fill ‘Shipping origin address’ in Settings > Shipping or ensure PPL API returns a complete address.", true);
        throw new NopException("Sender address cannot be resolved.");
    }

    /// <summary>
    /// Every listed text field must be non-blank and a country must be set. For example, an origin
    /// address that lacks only Company is rejected and triggers the PPL fallback.
    /// </summary>
    private static bool IsValidSenderAddress(Address a) =>
        a != null &&
        !string.IsNullOrWhiteSpace(a.City) &&
        !string.IsNullOrWhiteSpace(a.Address1) &&
        !string.IsNullOrWhiteSpace(a.FirstName) &&
        !string.IsNullOrWhiteSpace(a.Company) &&
        !string.IsNullOrWhiteSpace(a.PhoneNumber) &&
        !string.IsNullOrWhiteSpace(a.ZipPostalCode) &&
        !string.IsNullOrWhiteSpace(a.Email) &&
        a.CountryId > 0;
    
    /// <summary>
    /// Builds an in-memory Address that is never saved. PPL values win field by field, and the
    /// store origin, then store data, then fixed words fill whatever PPL leaves null.
    /// </summary>
    private async Task<Address> GetPplAccountAddress(PPLCustomerAddressResponse pplAddress, Address nopSenderAddress, global::Nop.Core.Domain.Stores.Store store)
    {
        if (pplAddress == null) 
            return null;

        int countryId;
        // Only a two-letter code is looked up. An unknown code gives country id 0, which makes
        // IsValidSenderAddress reject the result.
        if (!string.IsNullOrEmpty(pplAddress.Country) && pplAddress.Country.Length == 2)
        {
            var country = await _countryService.GetCountryByTwoLetterIsoCodeAsync(pplAddress.Country);
            countryId = country?.Id ?? 0;
        }
        else
        {
            // With no usable PPL country, the origin address's country is used; without one, the
            // country with ISO code CZ is used, and 0 if that is not found.
            countryId = (nopSenderAddress?.CountryId > 0) ? nopSenderAddress.CountryId.Value :
                        (await _countryService.GetCountryByTwoLetterIsoCodeAsync("CZ"))?.Id ?? 0;
        }
        
        // PPL supplies no email, so the origin address email is used, or else the email of the
        // first account GetAllEmailAccountsAsync returns.
        var email = nopSenderAddress?.Email ?? (await _emailAccountService.GetAllEmailAccountsAsync()).FirstOrDefault()?.Email;
        
        // The PPL Name fills both FirstName and Company. The phone never comes from PPL, only from
        // the origin address or the store.
        return new Address
        {
            City = pplAddress.City ?? nopSenderAddress?.City,
            Address1 = pplAddress.Street ?? nopSenderAddress?.Address1,
            FirstName = pplAddress.Name ?? nopSenderAddress?.FirstName ?? store?.Name ?? "Sender",
            Company = pplAddress.Name ?? nopSenderAddress?.Company ?? store?.CompanyName ?? "Company",
            PhoneNumber = nopSenderAddress?.PhoneNumber ?? store?.CompanyPhoneNumber,
            Email = email,
            ZipPostalCode = pplAddress.ZipCode ?? nopSenderAddress?.ZipPostalCode,
            CountryId = countryId
        };
    }

    /// <summary>
    /// Returns only the entry flagged Default. A non-empty list with no default entry also yields
    /// null. API exceptions are swallowed after being logged and notified, so the caller sees null.
    /// </summary>
    private async Task<PPLCustomerAddressResponse?> GetPplAccountAsync()
    {
        try
        {
            var addresses  = await _pplApiService.GetCustomerAddressesAsync();
            if (addresses == null || !addresses.Any())
            {
                await _logger.ErrorAsync("PPL API – empty accounts response.");
                return null;
            }

            return addresses.FirstOrDefault(a => a.Default);
        }
        catch (Exception ex)
        {
            await _logger.ErrorAsync("PPL API – error getting account info", ex);
            _notificationService.ErrorNotification("Error getting PPL Account info. Parcel was not created: " + ex.Message, true);
        }
        return null;
    }
    
    /// <summary>
    /// Prepares the shipment configuration model for a given order, extracting shipment data and resolving
    /// sender/recipient information from the order context.
    /// </summary>
    public async Task<PPLShipmentConfigurationResult> PrepareShipmentConfigurationAsync(int orderId)
    {
        // Orders not shipped by a PPL method get IsPplOrder false, letting the caller hide the PPL
        // block entirely.
        if (!await _pplShippingOptionService.IsPPLShippingMethodByOrderIdAsync(orderId))
        {
            return new PPLShipmentConfigurationResult
            {
                IsPplOrder = false, 
                ShipmentFound = false, 
                Model = null
            };
        }

        // Only rows still in LinkedToNopOrder status are editable here; of several, the one with
        // the latest CreatedOnUtc wins.
        var shipment = await _pplShipmentRepository.Table
            .Where(x => x.OrderId == orderId && x.Status == PickupPointStatus.LinkedToNopOrder)
            .OrderByDescending(x => x.CreatedOnUtc)
            .FirstOrDefaultAsync();

        if (shipment == null)
        {
            return new PPLShipmentConfigurationResult
            {
                IsPplOrder = true, 
                ShipmentFound = false, 
                Model = null
            };
        }

        var store = await _storeContext.GetCurrentStoreAsync();
        var order = await _orderService.GetOrderByIdAsync(orderId);
        // The customer is fetched only when the order exists, which avoids dereferencing a null
        // order.
        var customer = (order != null) ? await _customerService.GetCustomerByIdAsync(order.CustomerId) : null;
        // A missing order or customer is reported as ShipmentFound false, even though a matching
        // PPL row exists.
        if (order == null || customer == null)
            {
                await _logger.WarningAsync($"[PPL] Order or customer not found for orderId {orderId}");
                return new PPLShipmentConfigurationResult
                {
                    IsPplOrder = true, 
                    ShipmentFound = false, 
                    Model = null
                };
            }
            
        // Name, phone and email come from ShippingContactHelper rather than from the PPL row,
        // which stores only the pickup point and package data.
        var contact = await ShippingContactHelper.ResolveAsync(order, customer,  _addressService);
        var firstName = contact.FirstName;
        var lastName = contact.LastName;
        var phone = contact.Phone;
        var email = contact.Email;
        
        // Stored dimensions go through ToMillimeters for display; the save method applies ToMeters
        // in reverse.
        var mm  = ShippingDimensionHelper.ToMillimeters(new PackageDimensions
        {
            Height = shipment.Height, 
            Width = shipment.Width, 
            Length = shipment.Length
        });

        // The cash-on-delivery amount is the stored CashOnDeliveryAmount (main currency, converted
        // when the shipment is sent), rounded to 2 places.
        var model = new PPLShipmentModel
        {
            OrderId = orderId,
            PPLCompanyName = store.CompanyName,
            PPLRecipientName = firstName + " " + lastName,
            PPLPickupPointId = shipment.PickupPointId,
            PPLPickupPointAddress = $"{shipment.Street}, {shipment.City}, {shipment.Zip}",
            PPLPhone = phone,
            PPLEmail = email,
            PPLEshopId = store.Id.ToString(), 
            PPLShippingPrice = Math.Round(shipment.ShippingPrice, 2),
            PPLCurrency = shipment.Currency ?? order.CustomerCurrencyCode,
            PPLUseCashOnDelivery = shipment.UseCashOnDelivery,
            PPLCashOnDeliveryAmount = Math.Round(shipment.CashOnDeliveryAmount, 2),
            PPLWeight = shipment.Weight,
            PPLSpecifyDimensions = shipment.SpecifyDimensions,
            PPLLength = mm.Length,
            PPLWidth = mm.Width,
            PPLHeight = mm.Height,
            PPLNote = shipment.Note
        };
        // The full result is returned only when the order is PPL, a linked row exists and the
        // order and customer load.
        return new PPLShipmentConfigurationResult
        {
            IsPplOrder = true,
            ShipmentFound = true,
            Model = model
        };
    }

    /// <summary>
    /// Saves the admin shipment data from a form, updating the PPL shipment record with the latest configuration
    /// values. Converts string values to appropriate types before saving.
    /// </summary>
    public async Task SaveAdminShipmentDataAsync(ShipmentModel model, IFormCollection form)
    {
        // Form keys match the PPLShipmentModel property names filled by
        // PrepareShipmentConfigurationAsync.
        var note                    = form["PPLNote"].FirstOrDefault();
        var currency                = form["PPLCurrency"].FirstOrDefault();
        // A checkbox counts as true only when its first value parses as a boolean true; a missing
        // or unparsable value gives false.
        var useCod                  = bool.TryParse(form["PPLUseCashOnDelivery"].FirstOrDefault(), out var cod) && cod;
        var specifyDims             = bool.TryParse(form["PPLSpecifyDimensions"].FirstOrDefault(), out var dims) && dims;
        // Each decimal has commas turned into dots and is parsed with the invariant culture, so
        // "12,50" becomes "12.50", which is 12.50. An empty or unparsable value becomes 0 rather
        // than causing an error.
        var shippingPrice           = decimal.TryParse(
            NormaliseDecimal(form["PPLShippingPrice"].FirstOrDefault()), NumberStyles.Any, CultureInfo.InvariantCulture, out var sp) ? sp : 0m;
        var codAmount               = decimal.TryParse(
            NormaliseDecimal(form["PPLCashOnDeliveryAmount"].FirstOrDefault()), NumberStyles.Any, CultureInfo.InvariantCulture, out var ca) ? ca : 0m;
        var weight                  = decimal.TryParse(
            NormaliseDecimal(form["PPLWeight"].FirstOrDefault()), NumberStyles.Any, CultureInfo.InvariantCulture, out var w) ? w : 0m;
        var height                  = decimal.TryParse(
            NormaliseDecimal(form["PPLHeight"].FirstOrDefault()), NumberStyles.Any, CultureInfo.InvariantCulture, out var h) ? h : 0m;
        var width                   = decimal.TryParse(
            NormaliseDecimal(form["PPLWidth"].FirstOrDefault()), NumberStyles.Any, CultureInfo.InvariantCulture, out var wi) ? wi : 0m;
        var length                  = decimal.TryParse(
            NormaliseDecimal(form["PPLLength"].FirstOrDefault()), NumberStyles.Any, CultureInfo.InvariantCulture, out var le) ? le : 0m;

        // Unlike PrepareShipmentConfigurationAsync, this takes the row with the highest Id
        // whatever its status, so it can update a row that has already been sent.
        var currentPplShipment = await _pplShipmentRepository.Table
                                                      .Where(p => p.OrderId == model.OrderId)
                                                      .OrderByDescending(s => s.Id)
                                                      .FirstOrDefaultAsync();
        // With no PPL row for the order the form is silently ignored; nothing is created.
        if (currentPplShipment == null) 
            return;

        // Admin-entered dimensions are passed through ToMeters before storing, mirroring the
        // ToMillimeters call used for display.
        var mm = ShippingDimensionHelper.ToMeters(new PackageDimensions
        {
            Length = length, 
            Width = width, 
            Height = height
        });

        // Every field is overwritten, including with 0 or false when the form value was missing,
        // so a partial form clears the stored values.
        currentPplShipment.Note = note;
        currentPplShipment.ShippingPrice = shippingPrice;
        currentPplShipment.Currency = currency;
        currentPplShipment.UseCashOnDelivery = useCod;
        currentPplShipment.CashOnDeliveryAmount = codAmount;
        currentPplShipment.Weight = weight;
        currentPplShipment.SpecifyDimensions = specifyDims;
        currentPplShipment.Height = mm.Height; 
        currentPplShipment.Width = mm.Width; 
        currentPplShipment.Length = mm.Length;

        // A single update saves all changes to the row at once.
        await _pplShipmentRepository.UpdateAsync(currentPplShipment, true);
    }

    /// <summary>
    /// Attempts to generate a PDF label for the specified shipment using PPL API credentials and the most recent
    /// PPL shipment data.
    /// </summary>
    public async Task<PPLLabelResult> GenerateLabelPdfAsync(int shipmentId)
    {
        // The id is a nopCommerce shipment; its OrderId links it to the PPL rows.
        var shipment = await _shipmentService.GetShipmentByIdAsync(shipmentId);
        if (shipment == null)
            return new PPLLabelResult { Success = false, MissingConfiguration = false };
        
        // Settings come from the admin's active store scope, not the current store used elsewhere
        // in this class.
        var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
        var pplSettings = await _settingService.LoadSettingAsync<PPLSettings>(storeScope);
        // Missing API URL, client id or secret is flagged separately with MissingConfiguration, so
        // the caller can point to configuration instead of a generic failure.
        if (string.IsNullOrEmpty(pplSettings.ApiUrl) ||
            string.IsNullOrEmpty(pplSettings.ClientID) ||
            string.IsNullOrEmpty(pplSettings.ClientSecret))
            return new PPLLabelResult { Success = false, MissingConfiguration = true };

        // Statuses Created and LinkedToNopOrder are excluded, so only rows that have progressed
        // beyond linking are candidates; the highest Id wins.
        var currentPplShipment = await _pplShipmentRepository.Table 
                                                       .Where(s => 
                                                                   s.OrderId == shipment.OrderId && 
                                                                   s.Status != PickupPointStatus.Created &&
                                                                   s.Status != PickupPointStatus.LinkedToNopOrder)
                                                       .OrderByDescending(s => s.Id)
                                                       .FirstOrDefaultAsync();
        // A label also requires the carrier's shipment id, a batch id and a tracking number on the
        // nopCommerce shipment; if any is missing, the result is a plain failure.
        if (currentPplShipment == null || 
            string.IsNullOrEmpty(currentPplShipment.CarrierShipmentId) ||
            string.IsNullOrEmpty(currentPplShipment.PPLBatchId) ||
            string.IsNullOrEmpty(shipment.TrackingNumber))
            return new PPLLabelResult { Success = false, MissingConfiguration = false };

        // The label is requested by batch id, not by the carrier shipment id checked above.
        var pdfBytes = await _pplApiService.GenerateLabelAsync(currentPplShipment.PPLBatchId);
        // A null or zero-length response is treated the same as any other failure.
        if (pdfBytes == null || pdfBytes.Length == 0)
            return new PPLLabelResult { Success = false, MissingConfiguration = false };

        // On success the raw PDF bytes are returned for the caller to deliver.
        return new PPLLabelResult
            { Success = true, MissingConfiguration = false, LabelBytes = pdfBytes, };
    }

    
    /// <summary>
    /// Normalizes a decimal string by replacing comma decimal separators with dots.
    /// </summary>
    internal static string NormaliseDecimal(string? input) => input?.Replace(',', '.') ?? "";
}
