/*
 * Records a customer's DPD delivery choice during checkout in a single working DPDShipment row
 * with status Created. The choice is either a pickup point picked in a map widget or the
 * customer's current shipping address. Both save methods find the newest Created row for the
 * current customer and overwrite it, or insert one if none exists, so repeated selections replace
 * each other instead of piling up. Pickup point saves first try to swap the widget's address text
 * for parcel shop data from the DPD API, then also store the standard nopCommerce pickup point
 * attribute for the current store. GetDpdOptionTypesAsync turns the configured pickup options into
 * a lookup keyed by public name.
 */
using Fendalia.Nop.Shipping.Presentation.Models;
using Fendalia.Plugin.Shipping.DPD.Core.Domain;
using Fendalia.Plugin.Shipping.DPD.Core.Enums;
using Fendalia.Plugin.Shipping.DPD.Infrastructure;
using Fendalia.Plugin.Shipping.DPD.Presentation.Models;
using Fendalia.Plugin.Shipping.DPD.Services.Interfaces;
using Microsoft.AspNetCore.Http;
using Nop.Core;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Shipping;
using Nop.Data;
using Nop.Services.Common;
using Nop.Services.Directory;
using Nop.Services.Logging;


namespace Fendalia.Plugin.Shipping.DPD.Services.Implementations;

/// <summary>
/// Checkout helpers for DPD Pickup Point and delivery address selection.
/// </summary>
public class DPDCheckoutService : IDPDCheckoutService
{
    private readonly IRepository<DPDShipment> _dpdShipmentRepository;
    private readonly IStoreContext _storeContext;
    private readonly IWorkContext _workContext;
    private readonly IGenericAttributeService _genericAttributeService;
    private readonly IAddressService _addressService;
    private readonly ICountryService _countryService;
    private readonly IDPDShippingOptionService _shippingOptionService;
    private readonly IDPDApiService _dpdApiService;
    private readonly ILogger _logger;

    public DPDCheckoutService(
        IRepository<DPDShipment> dpdShipmentRepository,
        IStoreContext storeContext,
        IWorkContext workContext,
        IGenericAttributeService genericAttributeService,
        IAddressService addressService,
        ICountryService countryService,
        IDPDShippingOptionService shippingOptionService,
        IDPDApiService dpdApiService,
        ILogger logger)
    {
        _dpdShipmentRepository = dpdShipmentRepository;
        _storeContext = storeContext;
        _workContext = workContext;
        _genericAttributeService = genericAttributeService;
        _addressService = addressService;
        _countryService = countryService;
        _shippingOptionService = shippingOptionService;
        _dpdApiService = dpdApiService;
        _logger = logger;
    }

    /// <summary>
    /// Saves selected DPD Pickup Point to a DPDShipment entity.
    /// </summary>
    /// <param name="model">Pickup point model</param>
    public async Task SavePickupPointAsync(DPDPickupPointModel model)
    {
        ArgumentNullException.ThrowIfNull(model);

        // The Id is required because it drives the parcel shop lookup below and is stored as
        // PickupPointId.
        if (string.IsNullOrEmpty(model.Id))
            throw new NopException("Invalid pickup point data.");

        // The store is only used to scope the saved pickup point attribute at the end.
        var customer = await _workContext.GetCurrentCustomerAsync() ?? throw new NopException("Customer not found.");
        var store = await _storeContext.GetCurrentStoreAsync();

        // Pickup data can come from Map API.
        // Resolve real parcel shop address by stable pickup-point Id on server when pickup-point mode is selected.
        if (model.IsPickupPoint)
        {
            try
            {
                // If the response or its data is null, the widget's values are kept unchanged.
                var response = await _dpdApiService.GetParcelShopByIdAsync(model.Id);
                var data = response?.data;
                if (data is not null)
                {
                    var company = (data.company ?? string.Empty).Trim();
                    var street = (data.street ?? string.Empty).Trim();
                    var houseNumber = (data.house_number ?? string.Empty).Trim();
                    var city = (data.city ?? string.Empty).Trim();
                    var postcode = (data.postcode ?? string.Empty).Trim();

                    // Empty parts are skipped, so street "Main" with house number "12" gives "Main
                    // 12", and a missing house number gives just "Main".
                    var streetWithNumber = string.Join(" ", new[] { street, houseNumber }.Where(x => !string.IsNullOrWhiteSpace(x)));

                    // The model is only overwritten when both company and street are present. City
                    // and zip fall back to the widget values when the API leaves them blank, and
                    // Country is never taken from the API.
                    if (!string.IsNullOrWhiteSpace(company) && !string.IsNullOrWhiteSpace(streetWithNumber))
                    {
                        model.Name = company;
                        model.Street = streetWithNumber;
                        model.City = !string.IsNullOrWhiteSpace(city) ? city : model.City;
                        model.Zip = !string.IsNullOrWhiteSpace(postcode) ? postcode : model.Zip;
                        // With company "Shop" this gives "Shop, Main 12".
                        model.FormattedAddress = model.Name + ", " + model.Street;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, including an API failure, is logged and swallowed, so the save
                // goes on with the widget data.
                await _logger.ErrorAsync(
                    $"DPD: Failed to construct Pickup point address via API, using widget model. Ex: {ex}");
            }
        }

        // Only rows still in Created status are reused, and other rows are left alone. If several
        // Created rows exist, the one with the latest CreatedOnUtc is updated.
        var entity = await _dpdShipmentRepository.Table
            .Where(x => x.CustomerId == customer.Id && x.Status == PickupPointStatus.Created)
            .OrderByDescending(x => x.CreatedOnUtc)
            .FirstOrDefaultAsync();

        if (entity is not null)
        {
            // The update also resets CreatedOnUtc, which keeps this row the newest one for the
            // next lookup.
            UpdatePickupPointShipment(entity, model);
            await _dpdShipmentRepository.UpdateAsync(entity);
        }
        else
        {
            entity = CreatePickupPointShipment(customer.Id, model);
            await _dpdShipmentRepository.InsertAsync(entity);
        }

        // The attribute is written only in pickup mode. Its Address joins name, city and street,
        // skipping blanks, for example "Shop, Praha, Main 12".
        if (model.IsPickupPoint)
        {
            // Keep standard pickup-point attribute for compatibility with Nop stores and UI selectors.
            var pickupPoint = new PickupPoint
            {
                Id = model.Id,
                Name = model.Name,
                Address = string.Join(", ", new[] { model.Name, model.City, model.Street }.Where(x => !string.IsNullOrWhiteSpace(x))),
                City = model.City,
                CountryCode = model.Country,
                ZipPostalCode = model.Zip,
                ProviderSystemName = DPDDefaults.PluginSystemName,
                PickupFee = decimal.Zero,
                DisplayOrder = 1
            };

            // The attribute is saved per store, so a customer's selection in one store does not
            // show up in another.
            await _genericAttributeService.SaveAttributeAsync(customer,
                global::Nop.Core.Domain.Customers.NopCustomerDefaults.SelectedPickupPointAttribute,
                pickupPoint,
                store.Id);
        }
    }

    /// <summary>
    /// Saves the current shipping address as DPD pickup/delivery snapshot.
    /// This clears previous PP data selection from the shipment table.
    /// </summary>
    public async Task SaveShippingAddressAsPickupPointAsync()
    {
        var customer = await _workContext.GetCurrentCustomerAsync() ?? throw new NopException("Customer not found.");

        // Both a selected shipping address id and an existing address record are required,
        // otherwise a NopException is thrown.
        var shippingAddressId = customer.ShippingAddressId ?? throw new NopException("No shipping address selected.");
        var address = await _addressService.GetAddressByIdAsync(shippingAddressId) ?? throw new NopException("Shipping address not found.");
        // A null CountryId is looked up as 0. The country may then be null, and its name is left
        // empty in the combined string.
        var country = await _countryService.GetCountryByIdAsync(address.CountryId ?? 0);
        // For example, "Brno, Main 1, 60200, Czechia". Without a country, the string ends in ", ".
        var completeAddress = $"{address.City}, {address.Address1}, {address.ZipPostalCode}, {country?.Name}";

        // This uses the same lookup as the pickup path, so switching from a pickup point to the
        // shipping address overwrites the same row.
        var entity = await _dpdShipmentRepository.Table
            .Where(x => x.CustomerId == customer.Id && x.Status == PickupPointStatus.Created)
            .OrderByDescending(x => x.CreatedOnUtc)
            .FirstOrDefaultAsync();

        if (entity is not null)
        {
            UpdateShipmentFromAddress(entity, address, country, completeAddress);
            await _dpdShipmentRepository.UpdateAsync(entity);
        }
        else
        {
            entity = CreateShipmentFromAddress(customer.Id, address, country, completeAddress);
            await _dpdShipmentRepository.InsertAsync(entity);
        }
    }

    /// <inheritdoc/>
    public async Task<IDictionary<string, OptionTypeInfo>> GetDpdOptionTypesAsync()
    {
        // Options with a blank PublicName are dropped because they could not serve as dictionary
        // keys.
        var options = (await _shippingOptionService.GetAllPickupPointOptionsAsync())
            .Where(o => !string.IsNullOrWhiteSpace(o.PublicName))
            .ToList();

        // Names are trimmed and compared ignoring case, so "Box" and " box " form one group; the
        // first trimmed form seen becomes the key. Pickup is always true. AllowBoxDelivery is true
        // only if every option in the group allows it. For the country, codes are uppercased and
        // deduplicated, SK is preferred, then alphabetical order applies, and CZ is the default.
        // For example, {"hu","cz"} gives "CZ", {"HU","sk"} gives "SK", and no codes gives "CZ".
        return options
            .GroupBy(o => o.PublicName.Trim(), StringComparer.OrdinalIgnoreCase)
            .ToDictionary(g => g.Key,
                g => new OptionTypeInfo
                {
                    Pickup = true,
                    AllowBoxDelivery = g.All(x => x.AllowBoxDelivery),
                    CountryIso2 = g
                        .Select(x => x.TargetCountryIso2)
                        .Where(x => !string.IsNullOrWhiteSpace(x))
                        .Select(x => x.Trim().ToUpperInvariant())
                        .Distinct()
                        .OrderByDescending(x => x == "SK")
                        .ThenBy(x => x)
                        .FirstOrDefault()
                        ?? "CZ"
                },
                StringComparer.OrdinalIgnoreCase);
    }

    #region Private helpers

    /// <summary>
    /// Copies every selection field from the model and refreshes the timestamp. It is shared by
    /// create and update so both paths store the same fields.
    /// </summary>
    private static void UpdatePickupPointShipment(DPDShipment entity, DPDPickupPointModel model)
    {
        entity.IsPickupPoint = model.IsPickupPoint;
        entity.PickupPointId = model.Id;
        // CarrierId is stored in its string form.
        entity.CarrierId = model.CarrierId.ToString() ?? string.Empty;
        entity.CarrierPickupPointId = model.CarrierPickupPointId;
        entity.Name = model.Name;
        entity.Street = model.Street;
        entity.City = model.City;
        entity.Zip = model.Zip;
        entity.Country = model.Country;
        entity.FormattedAddress = model.FormattedAddress;
        entity.CreatedOnUtc = DateTime.UtcNow;
    }

    /// <summary>
    /// Sets the owner and the Created status, then delegates the field copying, so a new row
    /// matches what an update would produce.
    /// </summary>
    private static DPDShipment CreatePickupPointShipment(int customerId, DPDPickupPointModel model)
    {
        var entity = new DPDShipment
        {
            CustomerId = customerId,
            Status = PickupPointStatus.Created,
            CreatedOnUtc = DateTime.UtcNow
        };

        UpdatePickupPointShipment(entity, model);

        return entity;
    }

    /// <summary>
    /// In address mode, PickupPointId holds the address Id as text (for example "42") and the
    /// carrier fields are blanked. Name and FormattedAddress both hold the combined address string.
    /// Country holds the two-letter ISO code, or is empty when the country is unknown.
    /// </summary>
    private static void UpdateShipmentFromAddress(DPDShipment entity, Address address, Country? country, string completeAddress)
    {
        entity.IsPickupPoint = false;
        entity.PickupPointId = address.Id.ToString();
        entity.CarrierId = string.Empty;
        entity.CarrierPickupPointId = string.Empty;
        entity.Name = completeAddress;
        entity.Street = address.Address1;
        entity.City = address.City;
        entity.Zip = address.ZipPostalCode;
        entity.Country = country?.TwoLetterIsoCode ?? string.Empty;
        entity.FormattedAddress = completeAddress;
        entity.CreatedOnUtc = DateTime.UtcNow;
    }

    /// <summary>
    /// Mirrors CreatePickupPointShipment for the shipping-address case and stores the row as
    /// Created with the current UTC time.
    /// </summary>
    private static DPDShipment CreateShipmentFromAddress(int customerId, Address address, Country? country, string completeAddress)
    {
        var entity = new DPDShipment
        {
            CustomerId = customerId,
            Status = PickupPointStatus.Created,
            CreatedOnUtc = DateTime.UtcNow
        };

        UpdateShipmentFromAddress(entity, address, country, completeAddress);

        return entity;
    }

    #endregion
}
