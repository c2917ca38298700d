/*
 * Serves the storefront checkout calls that record where a DPD parcel should go, and lists the DPD
 * pickup option types. `SavePickupPoint` and `SaveShippingAddressAsPickupPoint` both look up the
 * customer's newest `DPDShipment` in `Created` status and overwrite it, or insert a new `Created`
 * row if there is none, so repeated choices during one checkout reuse the same row.
 * `SavePickupPoint` also stores a nopCommerce `PickupPoint` as the customer's selected pickup
 * point attribute for the current store, but only when the choice is a pickup point.
 * `GetDpdOptionTypes` returns a JSON dictionary keyed by each option's public name.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Fendalia.Plugin.Shipping.DPD.Domain;
using Fendalia.Plugin.Shipping.DPD.Infrastructure;
using Fendalia.Plugin.Shipping.DPD.Models;
using Fendalia.Plugin.Shipping.DPD.Models.Enums;
using Fendalia.Plugin.Shipping.DPD.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Core.Domain.Common;
using Nop.Data;
using Nop.Services.Common;
using Nop.Services.Customers;
using Nop.Services.Directory;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Services.Shipping;
using Nop.Web.Factories;
using Nop.Web.Framework.Controllers;

namespace Fendalia.Plugin.Shipping.DPD.Controllers.Public
{
    public class DPDCheckoutController : BasePluginController
    {
        private readonly IDPDShippingOptionService _optionService;
        private readonly INotificationService _notificationService;
        private readonly ILocalizationService _localizationService;
        private readonly ICountryService _countryService;
        private readonly IWorkContext _workContext;
        private readonly IShippingService _shippingService;
        private readonly IGenericAttributeService _genericAttributeService;
        private readonly IRepository<DPDShipment> _dpdPickupPointRepository;
        private readonly IStoreContext _storeContext;
        private readonly IAddressService _addressService;
        private readonly IDPDShippingOptionService _dpdShippingOptionService;

        public DPDCheckoutController(
            IDPDShippingOptionService optionService,
            INotificationService notificationService,
            ILocalizationService localizationService,
            ICountryService countryService,
            IWorkContext workContext,
            IShippingService shippingService,
            IGenericAttributeService genericAttributeService,
            IRepository<DPDShipment> dpdPickupPointRepository,
            IStoreContext storeContext,
            IAddressService addressService,
            IDPDShippingOptionService dpdShippingOptionService
            )
        {
            _optionService = optionService;
            _notificationService = notificationService;
            _localizationService = localizationService;
            _countryService = countryService;
            _workContext = workContext;
            _shippingService = shippingService;
            _genericAttributeService = genericAttributeService;
            _dpdPickupPointRepository = dpdPickupPointRepository;
            _storeContext = storeContext;
            _addressService = addressService;
            _dpdShippingOptionService = dpdShippingOptionService;
        }

        /// <summary>
        /// Only authenticated callers with a valid antiforgery token reach this action.
        /// </summary>
        [HttpPost]
        [Authorize]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> SavePickupPoint(DPDPickupPointModel model)
        {
            var customer = await _workContext.GetCurrentCustomerAsync();
            if (customer == null)
                return Unauthorized();

            // Only `Id` and `City` are required; every other field is stored as received, even
            // when empty.
            if (string.IsNullOrEmpty(model.Id) || string.IsNullOrEmpty(model.City))
                return BadRequest("Invalid credentials.");

            var store = await _storeContext.GetCurrentStoreAsync();
            // Only the newest `Created` row by `CreatedOnUtc` is updated; any older `Created` rows
            // for the customer are left untouched.
            var existing = await _dpdPickupPointRepository
                .Table
                .Where(x => x.CustomerId == customer.Id && x.Status == PickupPointStatus.Created)
                .OrderByDescending(x => x.CreatedOnUtc)
                .FirstOrDefaultAsync();

            // The row is overwritten in place. Refreshing `CreatedOnUtc` keeps it the newest, so
            // the next call finds the same row again.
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
                existing.CreatedOnUtc = DateTime.UtcNow;

                await _dpdPickupPointRepository.UpdateAsync(existing, true);
            }
            else
            {
                var newShipment = new DPDShipment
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
                    Status = PickupPointStatus.Created,
                    CreatedOnUtc = DateTime.UtcNow
                };
                await _dpdPickupPointRepository.InsertAsync(newShipment, true);
            }

            // For a non-pickup choice, the shipment row is still saved, and the selected pickup
            // point attribute is left as it was.
            if (model.IsPickupPoint)
            {
                // `Address` joins street and city, so "Main 5" and "Brno" give "Main 5, Brno". The
                // pickup fee is fixed at zero.
                var selectedPickupPoint = new Nop.Core.Domain.Shipping.PickupPoint()
                {
                    Id = model.Id,
                    Name = model.Name,
                    Address = model.Street + ", " + model.City,
                    City = model.City,
                    CountryCode = model.Country,
                    ZipPostalCode = model.Zip,
                    ProviderSystemName = DPDDefaults.PluginSystemName,
                    PickupFee = decimal.Zero,
                    DisplayOrder = 1
                };

                // The attribute is saved under nopCommerce's own selected-pickup-point key and
                // scoped to the current store, which is where core checkout reads the customer's
                // pickup choice.
                await _genericAttributeService.SaveAttributeAsync(
                    customer,
                    Nop.Core.Domain.Customers.NopCustomerDefaults.SelectedPickupPointAttribute,
                    selectedPickupPoint,
                    store.Id
                );
            }
            return Json(new { success = true });
        }

        /// <summary>
        /// Records the customer's current default shipping address as a home-delivery target (not a
        /// pickup point) in the same shipment row used by `SavePickupPoint`.
        /// </summary>
        [HttpGet]
        public async Task<IActionResult> SaveShippingAddressAsPickupPoint()
        {
            var customer = await _workContext.GetCurrentCustomerAsync();
            if (customer == null)
                return Unauthorized();

            var store = await _storeContext.GetCurrentStoreAsync();
            // The customer must have a default shipping address set; otherwise the call returns
            // 400 before touching the repository.
            var shippingAddressId = customer.ShippingAddressId;
            if (!shippingAddressId.HasValue)
                return BadRequest("No shipping address selected.");

            var address = await _addressService.GetAddressByIdAsync(shippingAddressId.Value);
            if (address == null)
                return BadRequest("Shipping address not found.");

            // A missing `CountryId` is looked up as 0. If no country comes back, its name is
            // treated as empty.
            var country = await _countryService.GetCountryByIdAsync(address.CountryId ?? 0);
            // For example, City "Brno", Address1 "Main 5", zip "60200" and country "Czechia" give
            // "Brno, Main 5, 60200, Czechia". With no country, the string ends in ", ".
            var completeAddress = $"{address.City}, {address.Address1}, {address.ZipPostalCode}, {country?.Name}";
            var existing = await _dpdPickupPointRepository
                .Table
                .Where(x => x.CustomerId == customer.Id && x.Status == PickupPointStatus.Created)
                .OrderByDescending(x => x.CreatedOnUtc)
                .FirstOrDefaultAsync();

            if (existing != null)
            {
                // `PickupPointId` holds the address id as text, and the carrier fields are blanked
                // because no carrier point is involved.
                existing.IsPickupPoint = false;
                existing.PickupPointId = address.Id.ToString();
                existing.CarrierId = "";
                existing.CarrierPickupPointId = "";
                existing.Name = completeAddress;
                existing.Street = address.Address1;
                existing.City = address.City;
                existing.Zip = address.ZipPostalCode;
                existing.Country = country?.Name ?? "";
                existing.FormattedAddress = completeAddress;
                existing.CreatedOnUtc = DateTime.UtcNow;

                await _dpdPickupPointRepository.UpdateAsync(existing, true);
            }
            else
            {
                var newShipment = new DPDShipment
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
                    Country = country?.Name ?? "",
                    FormattedAddress = completeAddress,
                    Status = PickupPointStatus.Created,
                    CreatedOnUtc = DateTime.UtcNow
                };
                await _dpdPickupPointRepository.InsertAsync(newShipment, true);
            }
            return Ok(new { success = true });
        }

        /// <summary>
        /// Gives the storefront a lookup from public option name to flags describing each delivery
        /// type.
        /// </summary>
        [HttpGet]
        public async Task<IActionResult> GetDpdOptionTypes()
        {
            var options = await _dpdShippingOptionService.GetAllPickupPointOptionsAsync();
            // Blank names are skipped. Names are trimmed and grouped case-insensitively, so "Box "
            // and "box" share one key. `isBox` is true only when every option in the group allows
            // box delivery, and `isPickupPoint` is always true. The dictionary uses the same
            // comparer, so keys stay case-insensitive.
            var dict = options
                .Where(o => !string.IsNullOrWhiteSpace(o.PublicName))
                .GroupBy(o => o.PublicName.Trim(), StringComparer.OrdinalIgnoreCase)
                .ToDictionary(
                    g => g.Key,
                    g => new {
                        isPickupPoint = true,
                        isBox = g.All(x => x.AllowBoxDelivery)
                    },
                    StringComparer.OrdinalIgnoreCase
                );
            return Json(dict);
        }
    }
}
