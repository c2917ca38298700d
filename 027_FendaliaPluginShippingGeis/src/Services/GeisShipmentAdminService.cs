/*
 * Backs the admin screens for Geis shipments: it builds an edit model from a stored Geis shipment
 * record, writes edited form values back to a record, fetches a PDF label through the SOAP API,
 * and resolves the store's sender address. Dimensions pass through
 * ShippingDimensionHelper.ToMillimeters when shown and ToMeters when saved, so the two conversions
 * must stay inverse to each other. Numeric form input goes through Sanitize so that decimal commas
 * parse under the invariant culture. Missing records raise NopException, except in label
 * generation, which reports them through the returned PrintLabelResult.
 */
using System.Linq.Expressions;
using Fendalia.Plugin.Shipping.Geis.Domain;
using Fendalia.Plugin.Shipping.Geis.Helpers;
using Fendalia.Plugin.Shipping.Geis.Interfaces;
using Fendalia.Plugin.Shipping.Geis.Models;
using Microsoft.AspNetCore.Http;
using Nop.Core;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Shipping;
using Nop.Core.Domain.Stores;
using Nop.Data;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Customers;
using Nop.Services.Logging;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Services.Shipping;

namespace Fendalia.Plugin.Shipping.Geis.Services;

public class GeisShipmentAdminService : IGeisShipmentAdminService
{
    private readonly IRepository<GeisShipment> _geisShipmentRepository;
    private readonly IGeisShippingOptionService _geisShippingOptionService;
    private readonly IAddressService _addressService;
    private readonly IOrderService _orderService;
    private readonly ICustomerService _customerService;
    private readonly IStoreContext _storeContext;
    private readonly IShipmentService _shipmentService;
    private readonly ISettingService _settingService;
    private readonly IGeisSoapApiService _geisSoapApiService;
    private readonly ILogger _logger;
    private readonly INotificationService _notificationService;

    public GeisShipmentAdminService(IRepository<GeisShipment> geisShipmentRepository,
        IGeisShippingOptionService geisShippingOptionService,
        IAddressService addressService,
        IOrderService orderService,
        ICustomerService customerService,
        IStoreContext storeContext,
        IShipmentService shipmentService,
        ISettingService settingService,
        IGeisSoapApiService geisSoapApiService,
        ILogger logger,
        INotificationService notificationService)
    {
        _geisShipmentRepository = geisShipmentRepository;
        _geisShippingOptionService = geisShippingOptionService;
        _addressService = addressService;
        _orderService = orderService;
        _customerService = customerService;
        _storeContext = storeContext;
        _shipmentService = shipmentService;
        _settingService = settingService;
        _geisSoapApiService = geisSoapApiService;
        _logger = logger;
        _notificationService = notificationService;
    }

    /// <summary>
    /// Returns null when the order does not use the Geis method. Otherwise it throws if there is no
    /// Geis record with status 1, or if the order or customer is missing. Among status 1 records it
    /// picks the newest CreatedOnUtc.
    /// </summary>
    public async Task<GeisShipmentModel> PrepareAdminShipmentConfigurationAsync(int orderId)
    {
        var shippingBySender = await _geisShippingOptionService.IsGeisShippingMethodByOrderIdAsync(orderId);
        if (!shippingBySender)
            return null;

        // Vezmeme poslední Geis záznam pro danou objednávku (protože import může mít více záznamů)
        var shipment = await _geisShipmentRepository.Table
            .Where(x => x.OrderId == orderId && (int)x.Status == 1)
            .OrderByDescending(x => x.CreatedOnUtc)
            .FirstOrDefaultAsync();

        if (shipment == null)
            throw new NopException("Zásilka Geis nenalezena.");

        var store = await _storeContext.GetCurrentStoreAsync();
        var order = await _orderService.GetOrderByIdAsync(orderId);
        if (order == null)
            throw new NopException("Objednávka nenalezena.");

        var customer = await _customerService.GetCustomerByIdAsync(order.CustomerId);
        if (customer == null)
            throw new NopException("Zákazník nenalezen.");

        string phone;
        string email;

        // Phone and email fall back to the customer one field at a time. This happens when the
        // address is missing or the field is null. An empty string on the address is kept, because
        // ?? only replaces null.
        if (order.ShippingAddressId.HasValue)
        {
            var shippingAddress = await _addressService.GetAddressByIdAsync(order.ShippingAddressId.Value);
            phone = shippingAddress?.PhoneNumber ?? customer.Phone;
            email = shippingAddress?.Email ?? customer.Email;
        }
        else
        {
            phone = customer.Phone;
            email = customer.Email;
        }

        // The stored record's dimensions are converted to millimeters for display.
        // SaveGeisShipmentDataAsync converts them back with ToMeters.
        var dimension = ShippingDimensionHelper.ToMillimeters(new PackageDimensions
        {
            Height = shipment.Height,
            Width = shipment.Width,
            Length = shipment.Length
        });

        var model = new GeisShipmentModel
        {
            OrderId = orderId,
            GeisCompanyName = store.CompanyName,
            GeisRecipientName = $"{customer.FirstName} {customer.LastName}",
            GeisPickupPointId = shipment.PickupPointId,
            GeisPickupPointAddress = $"{shipment.Street}, {shipment.City}, {shipment.Zip}",
            GeisPhone = phone,
            GeisEmail = email,
            GeisEshopId = store.Id.ToString(),
            GeisShippingPrice = Math.Round(shipment.ShippingPrice, 2),
            GeisCurrency = shipment.Currency ?? order.CustomerCurrencyCode,
            GeisUseCashOnDelivery = shipment.UseCashOnDelivery,
            GeisCashOnDeliveryAmount = Math.Round(shipment.CashOnDeliveryAmount, 2),
            GeisWeight = shipment.Weight,
            GeisSpecifyDimensions = shipment.SpecifyDimensions,
            GeisLength = dimension.Length,
            GeisWidth = dimension.Width,
            GeisHeight = dimension.Height,
            GeisNote = shipment.Note
        };

        return model;
    }

    /// <summary>
    /// Invalid input is not rejected. Text that fails to parse becomes 0 or false and is saved. The
    /// record is chosen by highest Id regardless of status, which can differ from the status 1,
    /// newest-CreatedOnUtc record that PrepareAdminShipmentConfigurationAsync shows.
    /// </summary>
    public async Task SaveGeisShipmentDataAsync(int orderId, IFormCollection form)
    {
        if (form == null)
            throw new ArgumentNullException(nameof(form));

        var note = form["GeisNote"].FirstOrDefault();
        var currency = form["GeisCurrency"].FirstOrDefault();
        // Only text that bool.TryParse accepts as true, case-insensitive "true" with optional
        // surrounding whitespace, enables the flag. A missing field or any other text gives false.
        var useCod = bool.TryParse(form["GeisUseCashOnDelivery"].FirstOrDefault(), out var cod) && cod;
        var specifyDims = bool.TryParse(form["GeisSpecifyDimensions"].FirstOrDefault(), out var specify) && specify;

        // A comma is swapped for a dot before parsing, so "12,50" becomes 12.50. "1.234,5" becomes
        // "1.234.5", which fails to parse and is saved as 0.
        var shippingPrice = decimal.TryParse(Sanitize(form["GeisShippingPrice"].FirstOrDefault()), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var price) ? price : 0m;
        var codAmount = decimal.TryParse(Sanitize(form["GeisCashOnDeliveryAmount"].FirstOrDefault()), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var amount) ? amount : 0m;
        var weight = decimal.TryParse(Sanitize(form["GeisWeight"].FirstOrDefault()), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var wgt) ? wgt : 0m;
        var height = decimal.TryParse(Sanitize(form["GeisHeight"].FirstOrDefault()), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var h) ? h : 0m;
        var width = decimal.TryParse(Sanitize(form["GeisWidth"].FirstOrDefault()), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var w) ? w : 0m;
        var length = decimal.TryParse(Sanitize(form["GeisLength"].FirstOrDefault()), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var len) ? len : 0m;

        // Uložit pouze poslední aktuální Geis záznam pro danou objednávku
        var shipment = await _geisShipmentRepository.Table
            .Where(p => p.OrderId == orderId)
            .OrderByDescending(s => s.Id)
            .FirstOrDefaultAsync();

        if (shipment == null)
            throw new NopException("Geis shipment for this order was not found.");

        // Values from the form are converted with ToMeters before they are stored. This keeps
        // stored dimensions in the unit that the display path converts from.
        var dims = ShippingDimensionHelper.ToMeters(new()
        {
            Length = length,
            Width = width,
            Height = height
        });

        shipment.Note = note;
        shipment.ShippingPrice = shippingPrice;
        shipment.Currency = currency;
        shipment.UseCashOnDelivery = useCod;
        shipment.CashOnDeliveryAmount = codAmount;
        shipment.Weight = weight;
        shipment.SpecifyDimensions = specifyDims;
        shipment.Height = dims.Height;
        shipment.Width = dims.Width;
        shipment.Length = dims.Length;

        // The record is saved only after every field has been assigned. A missing record throws
        // before anything is written.
        await _geisShipmentRepository.UpdateAsync(shipment, true);
    }

    /// <summary>
    /// Builds a label for a nop shipment. If the Geis API settings are incomplete, it sets
    /// FallbackToDefaultPackagingSlip. If the shipment, the Geis record, an identifier or the PDF
    /// is missing, it returns the result with Success left unset.
    /// </summary>
    public async Task<PrintLabelResult> GenerateLabelPdfAsync(int shipmentId)
    {
        var result = new PrintLabelResult();

        var shipment = await _shipmentService.GetShipmentByIdAsync(shipmentId);
        if (shipment is null)
            return result;

        // The settings come from the active store scope configuration, not from the current store
        // used elsewhere in this class.
        var storeId = await _storeContext.GetActiveStoreScopeConfigurationAsync();
        var geisSettings = await _settingService.LoadSettingAsync<GeisSettings>(storeId);

        // Pokud není nakonfigurované Geis API, přepni na základní slip (ten se pak negeneruje).
        if (string.IsNullOrEmpty(geisSettings.ApiUrl) || string.IsNullOrEmpty(geisSettings.ClientCode) || string.IsNullOrEmpty(geisSettings.ClientPassword))
        {
            result.FallbackToDefaultPackagingSlip = true;
            return result;
        }

        // The Geis record is chosen by highest Id among records whose status is neither 0 nor 1.
        var geisShipment = await _geisShipmentRepository.Table
            .Where(s => s.OrderId == shipment.OrderId && (int)s.Status != 0 && (int)s.Status != 1)
            .OrderByDescending(s => s.Id)
            .FirstOrDefaultAsync();

        // Both identifiers must be non-empty, but only CarrierShipmentId is sent in the request.
        // The nop TrackingNumber only gates the call.
        if (geisShipment is null || string.IsNullOrEmpty(geisShipment.CarrierShipmentId) || string.IsNullOrEmpty(shipment.TrackingNumber))
            return result;

        // The request asks for exactly one shipment number.
        var labelRequest = new GServiceProd.LabelRequest
        {
            Position = 1,
            Format = 0,
            ShipmentNumbers = new[]
            {
                new GServiceProd.LabelItem
                {
                    ShipmentNumber = geisShipment.CarrierShipmentId
                }
            }
        };

        var response = await _geisSoapApiService.GetLabelAsync(labelRequest);
        // Only the first entry of LabelData is used. The null-conditional chain turns a null
        // response or empty list into the early return.
        var pdf = response?.LabelData?.FirstOrDefault()?.Data;
        if (pdf is null || pdf.Length == 0)
            return result;

        result.Success = true;
        result.LabelBytes = pdf;
        return result;
    }

    /// <summary>
    /// The only source is the ShippingOriginAddressId in ShippingSettings for the current store. If
    /// no valid address is found, it logs an error, shows an admin notification and then throws, so
    /// callers never receive null.
    /// </summary>
    public async Task<Address> GetNopDefaultSenderAddressAsync()
    {
        var store = await _storeContext.GetCurrentStoreAsync();
        var shippingSettings = await _settingService.LoadSettingAsync<ShippingSettings>(store.Id);

        Address senderAddress = null;

        // If the settings are null or the id is 0 or less, no lookup happens. senderAddress stays
        // null and fails validation.
        if (shippingSettings?.ShippingOriginAddressId > 0)
        {
            senderAddress = await _addressService.GetAddressByIdAsync(shippingSettings.ShippingOriginAddressId);
        }
        if (IsValidSenderAddress(senderAddress))
        {
            return senderAddress;
        }

        await _logger.ErrorAsync("Sender address cannot be resolved (NOP ShippingOrigin invalid/missing and Geis account unavailable).");
        _notificationService.ErrorNotification("Sender address is missing. Fill ‘Shipping origin address’ in Settings > Shipping or ensure Geis API returns a complete address.", true);
        throw new NopException("Sender address cannot be resolved.");
    }

    /// <summary>
    /// All eight conditions must hold. City, street, first name, company, phone, postal code and
    /// email must each contain non-whitespace text. CountryId must be greater than 0, and the
    /// property pattern treats a null CountryId as failing. LastName is not checked.
    /// </summary>
    private static bool IsValidSenderAddress(Address a) =>
        a is not null
        && !string.IsNullOrWhiteSpace(a.City)
        && !string.IsNullOrWhiteSpace(a.Address1)
        && !string.IsNullOrWhiteSpace(a.FirstName)
        && !string.IsNullOrWhiteSpace(a.Company)
        && !string.IsNullOrWhiteSpace(a.PhoneNumber)
        && !string.IsNullOrWhiteSpace(a.ZipPostalCode)
        && !string.IsNullOrWhiteSpace(a.Email)
        && a.CountryId is > 0;

    /// <summary>
    /// Null becomes an empty string, which decimal.TryParse rejects, so the caller stores 0. Every
    /// comma is replaced, not just the first.
    /// </summary>
    internal static string Sanitize(string input) => input?.Replace(',', '.') ?? string.Empty;
}
