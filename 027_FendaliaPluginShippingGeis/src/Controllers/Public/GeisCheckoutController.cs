/*
 * Storefront endpoints used during checkout to record where a Geis order should go. Both save
 * actions look up the customer's newest draft GeisShipment in status None and overwrite it,
 * inserting a new one only when none exists. SavePickupPoint stores a posted pickup point or
 * delivery address, and for pickup points also writes nopCommerce's selected-pickup-point
 * attribute for the current store. SaveShippingAddressAsPickupPoint copies the customer's current
 * shipping address into the draft instead. GetGeisOptionTypes returns the pickup-point option
 * public names as a lookup map for the client.
 */
using Nop.Web.Framework.Controllers;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Nop.Services.Common;
using Nop.Services.Directory;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Core;
using Nop.Services.Shipping;
using Nop.Data;
using Fendalia.Plugin.Shipping.Geis.Domain;
using Fendalia.Plugin.Shipping.Geis.Interfaces;
using Fendalia.Nop.Shipping.Presentation.Models;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Shipping;
using Nop.Services.Catalog;
using Fendalia.Nop.Shipping.Core.Enums;

namespace Fendalia.Plugin.Shipping.Geis.Controllers.Public;

public class GeisCheckoutController : BasePluginController
{
    #region Fields

    private readonly IGeisShippingOptionService _optionService;
    private readonly INotificationService _notificationService;
    private readonly ILocalizationService _localizationService;
    private readonly ICountryService _countryService;
    private readonly IWorkContext _workContext;
    private readonly IShippingService _shippingService;
    private readonly IGenericAttributeService _genericAttributeService;
    /// <summary>
    /// Despite its name, this repository holds GeisShipment rows, which serve here as per-customer
    /// checkout drafts.
    /// </summary>
    private readonly IRepository<GeisShipment> _GeisPickupPointRepository;
    private readonly IStoreContext _storeContext;
    private readonly IAddressService _addressService;
    private readonly IGeisShippingOptionService _GeisShippingOptionService;

    #endregion

    #region Ctor

    public GeisCheckoutController(
        IGeisShippingOptionService optionService,
        INotificationService notificationService,
        ILocalizationService localizationService,
        ICountryService countryService,
        IWorkContext workContext,
        IShippingService shippingService,
        IGenericAttributeService genericAttributeService,
        IRepository<GeisShipment> GeisPickupPointRepository,
        IStoreContext storeContext,
        IAddressService addressService,
        IGeisShippingOptionService GeisShippingOptionService)
    {
        _optionService = optionService;
        _notificationService = notificationService;
        _localizationService = localizationService;
        _countryService = countryService;
        _workContext = workContext;
        _shippingService = shippingService;
        _genericAttributeService = genericAttributeService;
        _GeisPickupPointRepository = GeisPickupPointRepository;
        _storeContext = storeContext;
        _addressService = addressService;
        _GeisShippingOptionService = GeisShippingOptionService;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Создание нового пикап-поинта (или доставки на адрес) согласно модели.
    /// Сохраняем его в базе данных и обновляем настройки пользовательского атрибута.
    /// </summary>
    /// <param name="model">Модель пикап-поинта или адреса доставки.</param>
    [HttpPost]
    [Authorize]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> SavePickupPoint(PickupPointModel model)
    {
        var customer = await _workContext.GetCurrentCustomerAsync();
        if (customer == null)
            return Unauthorized();

        // Both the point id and the city must be present, otherwise the response is 400 with this
        // fixed message.
        if (string.IsNullOrEmpty(model.Id) || string.IsNullOrEmpty(model.City))
            return BadRequest("Invalid credentials.");

        var store = await _storeContext.GetCurrentStoreAsync();
        // Only the newest draft in status None is reused. Older None rows for the same customer,
        // and drafts already past None, are never touched here.
        var existing = await _GeisPickupPointRepository.Table
            .Where(x => x.CustomerId == customer.Id && x.Status == PickupStatus.None)
            .OrderByDescending(x => x.CreatedOnUtc)
            .FirstOrDefaultAsync();

        if (existing != null)
        {
            existing.IsPickupPoint = model.IsPickupPoint;
            existing.PickupPointId = model.Id;
            existing.CarrierId = model.CarrierId.ToString() ?? "";
            existing.CarrierPickupPointId = model.CarrierPickupPointId;
            existing.Name = model.Name;
            existing.Street = model.Street;
            existing.City = model.City;
            existing.Zip = model.Zip;
            existing.Country = model.Country;
            existing.FormattedAddress = model.FormattedAddress;
            // CreatedOnUtc is refreshed on every save, which keeps this row the newest one for
            // both this lookup and later lookups ordered by creation time.
            existing.CreatedOnUtc = DateTime.UtcNow;
            await _GeisPickupPointRepository.UpdateAsync(existing);
        }
        else
        {
            var newPointPickup = new GeisShipment
            {
                CustomerId = customer.Id,
                IsPickupPoint = model.IsPickupPoint,
                PickupPointId = model.Id,
                CarrierId = model.CarrierId.ToString() ?? "",
                CarrierPickupPointId = model.CarrierPickupPointId,
                Name = model.Name,
                Street = model.Street,
                City = model.City,
                Zip = model.Zip,
                Country = model.Country,
                FormattedAddress = model.FormattedAddress,
                Status = PickupStatus.None,
                CreatedOnUtc = DateTime.UtcNow
            };
            await _GeisPickupPointRepository.InsertAsync(newPointPickup);
        }

        // Only a pickup-point choice writes the attribute. Choosing a plain address leaves any
        // previously saved pickup point attribute in place.
        if (model.IsPickupPoint)
        {
            // Address is built as "<street>, <city>", the provider is set to this plugin's system
            // name, and the fee is fixed at 0.
            var selected = new PickupPoint
            {
                Id = model.Id,
                Name = model.Name,
                Address = model.Street + ", " + model.City,
                City = model.City,
                CountryCode = model.Country,
                ZipPostalCode = model.Zip,
                ProviderSystemName = GeisDefaults.PluginSystemName,
                PickupFee = 0,
                DisplayOrder = 1
            };
            // The attribute is saved per store id, so a selection made in one store does not carry
            // over to another.
            await _genericAttributeService.SaveAttributeAsync(
                customer,
                NopCustomerDefaults.SelectedPickupPointAttribute,
                selected,
                store.Id);
        }

        return Json(new { success = true });
    }

    [HttpGet]
    public async Task<IActionResult> SaveShippingAddressAsPickupPoint()
    {
        var customer = await _workContext.GetCurrentCustomerAsync();
        if (customer == null)
            return Unauthorized();

        var store = await _storeContext.GetCurrentStoreAsync();

        // The customer must already have a shipping address chosen; otherwise the response is 400.
        if (!customer.ShippingAddressId.HasValue)
            return BadRequest("No shipping address selected.");

        var address = await _addressService.GetAddressByIdAsync(customer.ShippingAddressId.Value);
        if (address == null)
            return BadRequest("Shipping address not found.");

        // A null CountryId looks up id 0. If no country comes back, the name part of the text is
        // blank and Country is stored as an empty string.
        var country = await _countryService.GetCountryByIdAsync(address.CountryId ?? 0);
        // The text is ordered city, street, postal code, country name, and is stored as both Name
        // and FormattedAddress.
        string completeAddress = $"{address.City}, {address.Address1}, {address.ZipPostalCode}, {country?.Name}";

        var existing = await _GeisPickupPointRepository.Table
            .Where(x => x.CustomerId == customer.Id && x.Status == PickupStatus.None)
            .OrderByDescending(x => x.CreatedOnUtc)
            .FirstOrDefaultAsync();

        if (existing != null)
        {
            existing.IsPickupPoint = false;
            // For address delivery, PickupPointId holds the nop address id as text, and both
            // carrier fields are cleared to empty strings.
            existing.PickupPointId = address.Id.ToString();
            existing.CarrierId = "";
            existing.CarrierPickupPointId = "";
            existing.Name = completeAddress;
            existing.Street = address.Address1;
            existing.City = address.City;
            existing.Zip = address.ZipPostalCode;
            existing.Country = country?.TwoLetterIsoCode ?? "";
            existing.FormattedAddress = completeAddress;
            existing.CreatedOnUtc = DateTime.UtcNow;
            await _GeisPickupPointRepository.UpdateAsync(existing);
        }
        else
        {
            var newPointPickup = new GeisShipment
            {
                CustomerId = customer.Id,
                IsPickupPoint = false,
                PickupPointId = address.Id.ToString(),
                CarrierId = "",
                CarrierPickupPointId = "",
                Name = completeAddress,
                Street = address.Address1,
                City = address.City,
                Zip = address.ZipPostalCode,
                Country = country?.TwoLetterIsoCode ?? "",
                FormattedAddress = completeAddress,
                Status = PickupStatus.None,
                CreatedOnUtc = DateTime.UtcNow
            };
            await _GeisPickupPointRepository.InsertAsync(newPointPickup);
        }

        return Ok(new { success = true });
    }

    [HttpGet]
    public async Task<IActionResult> GetGeisOptionTypes()
    {
        var options = await _GeisShippingOptionService.GetAllPickupPointOptionsAsync();

        // Blank names are dropped, the rest are trimmed and grouped without regard to case, and
        // each value is true. For example, " Box " and "box" become one key "Box", spelled as the
        // first one seen.
        var pickupPointNames = options
            .Where(o => !string.IsNullOrWhiteSpace(o.PublicName))
            .Select(o => o.PublicName.Trim())
            .GroupBy(n => n, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(g => g.Key, _ => true, StringComparer.OrdinalIgnoreCase);

        // The result serializes to a JSON object keyed by option name, so the client can test a
        // name by key lookup.
        return Json(pickupPointNames);
    }

    #endregion
}
