/*
 * Records a customer's PPL delivery choice at checkout as one open PPLShipment row: either a
 * selected pickup point or the customer's own shipping address. Both save paths look up the
 * customer's newest row with Created status. They update that row in place when it exists and
 * insert a new one otherwise. Field mapping goes through the private Update helpers, which the
 * Create helpers also reuse. A pickup-point save also stores the point as the customer's
 * selected-pickup-point generic attribute for the current store. A separate method condenses the
 * configured pickup-point options into per-name type info.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Fendalia.Nop.Shipping.Presentation.Models;
using Fendalia.Plugin.Shipping.PPL.Core.Domain;
using Fendalia.Plugin.Shipping.PPL.Core.Enums;
using Fendalia.Plugin.Shipping.PPL.Infrastructure;
using Fendalia.Plugin.Shipping.PPL.Presentation.Models;
using Fendalia.Plugin.Shipping.PPL.Services.Interfaces;
using Nop.Core;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Shipping;
using Nop.Core.Domain.Stores;
using Nop.Data;
using Nop.Services.Common;
using Nop.Services.Directory;

namespace Fendalia.Plugin.Shipping.PPL.Services.Implementations;

public class PPLCheckoutService : IPPLCheckoutService
{
    #region Fields

    /// <summary>
    /// Holds the per-customer selection rows that both save methods read and write.
    /// </summary>
    private readonly IRepository<PPLShipment> _pplShipmentRepository;
    private readonly IStoreContext _storeContext;
    private readonly IGenericAttributeService _genericAttributeService;
    private readonly IAddressService _addressService;
    private readonly ICountryService _countryService;
    private readonly IPPLShippingOptionService _pplShippingOptionService;

    #endregion

    #region Ctor

    public PPLCheckoutService(
        IRepository<PPLShipment> pplShipmentRepository,
        IStoreContext storeContext,
        IGenericAttributeService genericAttributeService,
        IAddressService addressService,
        ICountryService countryService,
        IPPLShippingOptionService pplShippingOptionService)
    {
        _pplShipmentRepository = pplShipmentRepository;
        _storeContext = storeContext;
        _genericAttributeService = genericAttributeService;
        _addressService = addressService;
        _countryService = countryService;
        _pplShippingOptionService = pplShippingOptionService;
    }

    #endregion

    #region Pickup points

    public async Task<PplCheckoutResult> SavePickupPointAsync(Customer customer, PPLPickupPointModel model)
    {
        var store = await _storeContext.GetCurrentStoreAsync();

        // Only the newest Created row is reused, so repeated saves overwrite that row rather than
        // adding another; older Created rows for the customer are not touched here.
        var existing = await _pplShipmentRepository.Table
            .Where(x => x.CustomerId == customer.Id && x.Status == PickupPointStatus.Created)
            .OrderByDescending(x => x.CreatedOnUtc)
            .FirstOrDefaultAsync();

        if (existing is not null)
        {
            UpdatePickupPointShipment(existing, model);
            await _pplShipmentRepository.UpdateAsync(existing);
        }
        else
        {
            var shipment = CreatePickupPointShipment(customer.Id, model);
            await _pplShipmentRepository.InsertAsync(shipment);
        }

        // The attribute is written only for pickup-point models; a non-pickup model leaves any
        // earlier saved attribute as it was.
        PickupPoint selectedPickupPoint = null;

        if (model.IsPickupPoint)
        {

            // Address joins the non-blank values of name, city and street with ", ". For example,
            // Name "Depot", City "Praha" and a blank Street give "Depot, Praha". The fee is fixed
            // at 0.
            selectedPickupPoint = new PickupPoint
            {
                Id = model.Id,
                Name = model.Name,
                Address = string.Join(", ", new[] { model.Name, model.City, model.Street }.Where(x => !string.IsNullOrWhiteSpace(x))),
                City = model.City,
                CountryCode = model.Country,
                ZipPostalCode = model.Zip,
                ProviderSystemName = PPLDefaults.PluginSystemName,
                PickupFee = 0,
                DisplayOrder = 1
            };
            await _genericAttributeService.SaveAttributeAsync(
                customer,
                NopCustomerDefaults.SelectedPickupPointAttribute,
                selectedPickupPoint,
                store.Id);
        }

        return PplCheckoutResult.Ok();
    }

    public async Task<PplCheckoutResult> SaveShippingAddressAsPickupPointAsync(Customer customer)
    {
        // Fails early without touching the repository when the customer has no shipping address.
        if (customer.ShippingAddressId == null)
            return PplCheckoutResult.Fail("No shipping address selected.");

        var address = await _addressService.GetAddressByIdAsync(customer.ShippingAddressId.Value);
        if (address is null)
            return PplCheckoutResult.Fail("Shipping address not found.");

        // A null CountryId is looked up as 0, and the country may come back null; code below
        // tolerates that through null-conditional access.
        var country = await _countryService.GetCountryByIdAsync(address.CountryId ?? 0);
        var city = address.City;
        var street = address.Address1;
        var zip = address.ZipPostalCode;
        var countryName = country?.Name;

        // A null value interpolates as empty text, so city "Brno", street "Main 1", zip "60200"
        // and no country give "Brno, Main 1, 60200, ".
        var completeAddress = $"{city}, {street}, {zip}, {countryName}";
        var existing = await _pplShipmentRepository.Table
            .Where(x => x.CustomerId == customer.Id && x.Status == PickupPointStatus.Created)
            .OrderByDescending(x => x.CreatedOnUtc)
            .FirstOrDefaultAsync();

        if (existing is not null)
        {
            UpdateShipmentFromAddress(existing, address, country, completeAddress);
            await _pplShipmentRepository.UpdateAsync(existing);
        }
        else
        {
            var shipment = CreateShipmentFromAddress(customer.Id, address, country, completeAddress);
            await _pplShipmentRepository.InsertAsync(shipment);
        }

        return PplCheckoutResult.Ok();
    }

    #endregion

    #region Option types

    public async Task<IDictionary<string, OptionTypeInfo>> GetPplOptionTypesAsync()
    {
        var options = await _pplShippingOptionService.GetAllPickupPointOptionsAsync();

        // Options with blank public names are dropped, and the rest are grouped by trimmed name
        // ignoring case. As a result, "Box" and " box " share one entry, keyed by the first name
        // seen.
        return options
            .Where(o => !string.IsNullOrWhiteSpace(o.PublicName))
            .GroupBy(o => o.PublicName.Trim(), StringComparer.OrdinalIgnoreCase)
            .ToDictionary(
                g => g.Key,
                g => new OptionTypeInfo
                {
                    Pickup = true,
                    AllowBoxDelivery = g.All(x => x.AllowBoxDelivery),
                    CountryIso2 = g.Select(x => x.TargetCountryIso2)
                        .Where(x => !string.IsNullOrWhiteSpace(x))
                        .Select(x => x.Trim().ToUpperInvariant())
                        .Distinct()
                        .OrderByDescending(x => x == "SK")
                        .ThenBy(x => x)
                        .FirstOrDefault() ?? "CZ"
                },
                StringComparer.OrdinalIgnoreCase);
    }

    #endregion

    #region Utilities

    /// <summary>
    /// Copies every model field onto the entity and resets CreatedOnUtc to now, so the updated row
    /// stays newest for the Created lookup. Status is not changed here. CarrierId is stored as its
    /// string form.
    /// </summary>
    private static void UpdatePickupPointShipment(PPLShipment entity, PPLPickupPointModel model)
    {
        entity.IsPickupPoint = model.IsPickupPoint;
        entity.PickupPointId = model.Id;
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
    /// Status is set to Created so the save methods can find this row later; the shared Update
    /// helper then fills the rest and sets CreatedOnUtc again.
    /// </summary>
    private static PPLShipment CreatePickupPointShipment(int customerId, PPLPickupPointModel model)
    {
        var shipment = new PPLShipment
        {
            CustomerId = customerId,
            Status = PickupPointStatus.Created,
            CreatedOnUtc = DateTime.UtcNow,
        };
        UpdatePickupPointShipment(shipment, model);
        return shipment;
    }

    /// <summary>
    /// Marks the row as non-pickup and stores the address id as PickupPointId text. The carrier ids
    /// are cleared. Name and FormattedAddress both get the combined address. Country holds the
    /// two-letter ISO code, unlike the country name in completeAddress, and is empty when no
    /// country was found.
    /// </summary>
    private static void UpdateShipmentFromAddress(PPLShipment entity, Address address, Country? country, string completeAddress)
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
    /// Same pattern as CreatePickupPointShipment: the Created status is fixed here, and address
    /// mapping is left to UpdateShipmentFromAddress.
    /// </summary>
    private static PPLShipment CreateShipmentFromAddress(int customerId, Address address, Country? country, string completeAddress)
    {
        var shipment = new PPLShipment
        {
            CustomerId = customerId,
            Status = PickupPointStatus.Created,
            CreatedOnUtc = DateTime.UtcNow,
        };
        UpdateShipmentFromAddress(shipment, address, country, completeAddress);
        return shipment;
    }

    #endregion
}
