/*
 * Stores a customer's chosen Packeta delivery target during checkout, and lists option types
 * grouped by public name. Both save methods resolve the current customer and store. They then look
 * up that customer's newest shipment row in Created status and either overwrite it or insert a new
 * one. SavePickupPointAsync takes a point the customer picked and, for real pickup points, also
 * writes the platform's selected-pickup-point attribute. SaveShippingAddressAsPickupPointAsync
 * copies the customer's current shipping address into the same row shape with IsPickupPoint set to
 * false. GetPacketaOptionTypesAsync reads the configured options and builds a dictionary of flags
 * keyed by public name.
 */
using Fendalia.Plugin.Shipping.Packeta.Core.Domain;
using Fendalia.Plugin.Shipping.Packeta.Core.Enums;
using Fendalia.Plugin.Shipping.Packeta.Infrastructure;
using Fendalia.Plugin.Shipping.Packeta.Infrastructure.Settings;
using Fendalia.Plugin.Shipping.Packeta.Presentation.Models;
using Fendalia.Plugin.Shipping.Packeta.Services.Helpers;
using Fendalia.Plugin.Shipping.Packeta.Services.Interfaces;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Shipping;
using Nop.Core.Domain.Stores;
using Nop.Core.Infrastructure;
using Nop.Data;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Directory;
using Nop.Services.Orders;
using Nop.Services.Payments;
using Nop.Services.Tax;
using System.ServiceModel;

namespace Fendalia.Plugin.Shipping.Packeta.Services.Implementations;

/// <summary>
/// Holds no state beyond injected services; every call reads the current customer and store from
/// the contexts, so results depend on the request it runs in.
/// </summary>
public class PacketaCheckoutService : IPacketaCheckoutService
{
    private readonly ICountryService _countryService;
    private readonly IWorkContext _workContext;
    private readonly IGenericAttributeService _genericAttributeService;
    /// <summary>
    /// Rows are PacketaShipment records, each tying a customer to a delivery target and a
    /// PacketaPickupStatus; both save methods only look up and reuse rows still in Created status.
    /// </summary>
    private readonly IRepository<PacketaShipment> _packetaPickupPointRepository;
    private readonly IStoreContext _storeContext;
    private readonly IAddressService _addressService;
    private readonly ISettingService _settingService;
    /// <summary>
    /// Supplies the configured options that GetPacketaOptionTypesAsync groups by public name.
    /// </summary>
    private readonly IPacketaShippingOptionService _packetaShippingOptionService;

    public PacketaCheckoutService(
        ICountryService countryService,
        IWorkContext workContext,
        IGenericAttributeService genericAttributeService,
        IRepository<PacketaShipment> packetaPickupPointRepository,
        IStoreContext storeContext,
        IAddressService addressService,
        ISettingService settingService,
        IPacketaShippingOptionService packetaShippingOptionService)
    {
        _countryService = countryService;
        _workContext = workContext;
        _genericAttributeService = genericAttributeService;
        _packetaPickupPointRepository = packetaPickupPointRepository;
        _storeContext = storeContext;
        _addressService = addressService;
        _settingService = settingService;
        _packetaShippingOptionService = packetaShippingOptionService;
    }

    /// <summary>
    /// Throws NopException when there is no current customer, or when the model is null or lacks Id
    /// or City; these checks run before any settings are loaded or rows are written.
    /// </summary>
    public async Task SavePickupPointAsync(PacketaPickupPointModel model)
    {
        // Získání aktuálního zákazníka
        var customer = await _workContext.GetCurrentCustomerAsync();
        if (customer == null)
        {
            throw new NopException("Customer not found.");
        }

        if (model == null || string.IsNullOrEmpty(model.Id) || string.IsNullOrEmpty(model.City))
        {
            throw new NopException("Invalid pickup point data.");
        }

        var store = await _storeContext.GetCurrentStoreAsync();

        var settings = await _settingService.LoadSettingAsync<PacketaSettings>(store.Id);

        // When the model carries no country and the store settings define a default country id
        // above zero, that country's two-letter ISO code is used instead; for example, model
        // Country "" with DefaultCountryId 5 gives the code of country 5, or null if no such
        // country is found.
        var country = model.Country;
        if (String.IsNullOrEmpty(country) && settings.DefaultCountryId > 0)
        {
            country = (await _countryService.GetCountryByIdAsync(settings.DefaultCountryId))?.TwoLetterIsoCode;
        }

        // Zkusíme najít existující Pickup Point
        var existingPickupPoint = await _packetaPickupPointRepository.Table

            .Where(x => x.CustomerId == customer.Id && x.Status == PacketaPickupStatus.Created)
            .OrderByDescending(x => x.CreatedOnUtc)
            .FirstOrDefaultAsync();

        // The query takes the Created row with the latest CreatedOnUtc for this customer, so at
        // most one row is changed per call and any older Created rows stay as they are.
        if (existingPickupPoint != null)
        {
            // Pokud existuje, aktualizujeme
            existingPickupPoint.IsPickupPoint = model.IsPickupPoint;
            existingPickupPoint.PickupPointId = model.Id;
            existingPickupPoint.CarrierId = model.CarrierId.ToString() ?? string.Empty;
            existingPickupPoint.CarrierPickupPointId = model.CarrierPickupPointId;
            existingPickupPoint.Name = model.Name;
            existingPickupPoint.Street = model.Street;
            existingPickupPoint.City = model.City;
            existingPickupPoint.Zip = model.Zip;
            existingPickupPoint.Country = country;
            existingPickupPoint.FormattedAddress = model.FormattedAddress;
            // Refreshing CreatedOnUtc keeps this row the newest Created one, so the next save's
            // descending-date lookup finds it again.
            existingPickupPoint.CreatedOnUtc = DateTime.UtcNow;
            await _packetaPickupPointRepository.UpdateAsync(existingPickupPoint);
        }
        else
        {
            // Pokud neexistuje, vytvoříme nový
            var pickupPoint = new PacketaShipment
            {
                CustomerId = customer.Id,
                IsPickupPoint = model.IsPickupPoint,
                PickupPointId = model.Id,
                CarrierId = model.CarrierId.ToString() ?? string.Empty,
                CarrierPickupPointId = model.CarrierPickupPointId,
                Name = model.Name,
                Street = model.Street,
                City = model.City,
                Zip = model.Zip,
                Country = country,
                FormattedAddress = model.FormattedAddress,
                Status = PacketaPickupStatus.Created,
                CreatedOnUtc = DateTime.UtcNow
            };
            await _packetaPickupPointRepository.InsertAsync(pickupPoint);
        }


        // Only pickup-point selections are written to the platform's SelectedPickupPoint customer
        // attribute for this store; for other selections this method does not write the attribute
        // at all.
        if (model.IsPickupPoint)
        {
            // Address joins the non-blank parts of Name, City and Street with ", ", so Name "Box
            // 12", City "Brno" and Street "" give "Box 12, Brno". PickupFee is zero and
            // ProviderSystemName ties the selection to this plugin.
            var selectedPickupPoint = new PickupPoint
            {
                Id = model.Id,
                Name = model.Name,
                Address = string.Join(", ", new[] { model.Name, model.City, model.Street }.Where(x => !string.IsNullOrWhiteSpace(x))),
                City = model.City,
                CountryCode = country,
                ZipPostalCode = model.Zip,
                ProviderSystemName = PacketaDefaults.PluginSystemName,
                PickupFee = decimal.Zero,
                DisplayOrder = 1
            };

            // Uložení generického atributu 'SelectedPickupPoint'
            await _genericAttributeService.SaveAttributeAsync(customer,
                NopCustomerDefaults.SelectedPickupPointAttribute,
                selectedPickupPoint,
                store.Id);
        }
    }

    /// <summary>
    /// Requires a current customer and a ShippingAddressId that resolves to an address, and throws
    /// its own NopException for each missing piece. It writes no generic attribute, unlike
    /// SavePickupPointAsync.
    /// </summary>
    public async Task SaveShippingAddressAsPickupPointAsync()
    {
        var customer = await _workContext.GetCurrentCustomerAsync();
        if (customer == null)
        {
            throw new NopException("Customer not found.");
        }

        var store = await _storeContext.GetCurrentStoreAsync();

        var settings = await _settingService.LoadSettingAsync<PacketaSettings>(store.Id);

        var shippingAddressId = customer.ShippingAddressId;
        if (!shippingAddressId.HasValue)
        {
            throw new NopException("No shipping address selected.");
        }

        var shippingAddress = await _addressService.GetAddressByIdAsync(shippingAddressId.Value);
        if (shippingAddress == null)
        {
            throw new NopException("Shipping address not found.");
        }

        // When the address has no CountryId, the store's DefaultCountryId is used. The country can
        // still come back null, which is why the later reads use ?. and fall back to an empty ISO
        // code.
        var country = await _countryService.GetCountryByIdAsync(shippingAddress.CountryId ?? settings.DefaultCountryId);
        // With City "Praha", Address1 "Main 1", Zip "11000" and country name "Czechia", this gives
        // "Praha, Main 1, 11000, Czechia"; with no country found, the string ends in ", ".
        var completeAddress = $"{shippingAddress.City}, {shippingAddress.Address1}, {shippingAddress.ZipPostalCode}, {country?.Name}";


        // Zkusíme najít existující Pickup Point
        var existingPickupPoint = await _packetaPickupPointRepository.Table

            .Where(x => x.CustomerId == customer.Id && x.Status == PacketaPickupStatus.Created)
            .OrderByDescending(x => x.CreatedOnUtc)
            .FirstOrDefaultAsync();

        if (existingPickupPoint != null)
        {
            // Pokud existuje, aktualizujeme
            existingPickupPoint.IsPickupPoint = false;
            // PickupPointId holds the address Id as text and the carrier fields are blanked, so
            // together with IsPickupPoint false this row describes a shipping address rather than
            // a pickup point.
            existingPickupPoint.PickupPointId = shippingAddress.Id.ToString();
            existingPickupPoint.CarrierId = string.Empty;
            existingPickupPoint.CarrierPickupPointId = String.Empty;
            existingPickupPoint.Name = completeAddress;
            existingPickupPoint.Street = shippingAddress.Address1;
            existingPickupPoint.City = shippingAddress.City;
            existingPickupPoint.Zip = shippingAddress.ZipPostalCode;
            existingPickupPoint.Country = country?.TwoLetterIsoCode ?? string.Empty;
            existingPickupPoint.FormattedAddress = completeAddress;
            existingPickupPoint.CreatedOnUtc = DateTime.UtcNow;
            await _packetaPickupPointRepository.UpdateAsync(existingPickupPoint);
        }
        else
        {
            // Pokud neexistuje, vytvoříme nový
            var pickupPoint = new PacketaShipment
            {
                CustomerId = customer.Id,
                IsPickupPoint = false,
                PickupPointId = shippingAddress.Id.ToString(),
                CarrierId = string.Empty,
                CarrierPickupPointId = String.Empty,
                Name = completeAddress,
                Street = shippingAddress.Address1,
                City = shippingAddress.City,
                Zip = shippingAddress.ZipPostalCode,
                Country = country?.TwoLetterIsoCode ?? string.Empty,
                FormattedAddress = completeAddress,
                Status = PacketaPickupStatus.Created,
                CreatedOnUtc = DateTime.UtcNow
            };
            await _packetaPickupPointRepository.InsertAsync(pickupPoint);
        }
    }

    /// <summary>
    /// Returns one entry per distinct public name among the configured options, with an anonymous
    /// object of flags as the value; options with a blank PublicName are dropped.
    /// </summary>
    public async Task<IDictionary<string, object>> GetPacketaOptionTypesAsync()
    {
        var options = await _packetaShippingOptionService.GetAllPickupPointOptionsAsync();

        var result = options
            .Where(o => !string.IsNullOrWhiteSpace(o.PublicName))
            .GroupBy(o => o.PublicName!.Trim(), StringComparer.OrdinalIgnoreCase)
            .ToDictionary(
                g => g.Key,
                g => (object)new
                {
                    // Any is always true. Specific is true only when every option in the group has
                    // RequireDropoffCapability set, so a single option without it makes Specific
                    // false for that name.
                    Any = true,

                    Specific = g.All(x => x.RequireDropoffCapability),
                },
                StringComparer.OrdinalIgnoreCase);

        return result;

    }

}
