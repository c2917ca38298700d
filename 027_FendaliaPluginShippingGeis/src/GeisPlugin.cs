/*
 * Connects this shipping integration to nopCommerce as a widget, a shipping rate method and a
 * pickup point provider. Install writes localization, saves default settings, seeds shipping
 * options and schedules a status sync task, and uninstall removes the settings, the resources and
 * the task. Rate calculation checks the request, adds up the weight and package size, resolves a
 * zone, and then filters the stored options by country, weight, size formula and zone price. The
 * widget adds a view component to the admin shipment details, and pickup points are not supplied.
 */
using Fendalia.Nop.Utils;
using Fendalia.Plugin.Shipping.Geis.Components;
using Fendalia.Plugin.Shipping.Geis.Domain;
using Fendalia.Plugin.Shipping.Geis.Helpers;
using Fendalia.Plugin.Shipping.Geis.Interfaces;
using Fendalia.Plugin.Shipping.Geis.Models;
using Fendalia.Plugin.Shipping.Geis.Services;
using Fendalia.Plugin.Shipping.Geis.Services.Tasks;
using Nop.Core;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Shipping;
using Nop.Core.Domain.ScheduleTasks;
using Nop.Data;
using Nop.Services.Cms;
using Nop.Services.Configuration;
using Nop.Services.Directory;
using Nop.Services.Plugins;
using Nop.Services.ScheduleTasks;
using Nop.Services.Shipping;
using Nop.Services.Shipping.Pickup;
using Nop.Services.Shipping.Tracking;
using Nop.Services.Localization;
using Nop.Web.Framework.Infrastructure;

namespace Fendalia.Plugin.Shipping.Geis
{
    public class GeisPlugin : BasePlugin, IWidgetPlugin, IShippingRateComputationMethod, IPickupPointProvider
    {
        private readonly ISettingService _settingService;
        private readonly ILocalizationService _localizationService;
        private readonly ILanguageService _languageService;
        private readonly IWebHelper _webHelper;
        private readonly IGeisShippingOptionService _GeisShippingOptionService;
        private readonly IShippingService _shippingService;
        private readonly ICountryService _countryService;
        private readonly IRepository<GeisShippingOption> _shippingOptionRepository;
        private readonly IScheduleTaskService _scheduleTaskService;
        private readonly GeisShipmentTracker _shipmentTracker;
        private readonly IStoreContext _storeContext;
        private readonly IZoneResolver _zoneResolver;

        public GeisPlugin(
            ISettingService settingService,
            ILocalizationService localizationService,
            ILanguageService languageService,
            IWebHelper webHelper,
            IGeisShippingOptionService GeisShippingOptionService,
            IShippingService shippingService,
            ICountryService countryService,
            IRepository<GeisShippingOption> shippingOptionRepository,
            IScheduleTaskService scheduleTaskService,
            GeisShipmentTracker shipmentTracker,
            IStoreContext storeContext,
            IZoneResolver zoneResolver)
        {
            _settingService = settingService;
            _localizationService = localizationService;
            _languageService = languageService;
            _webHelper = webHelper;
            _GeisShippingOptionService = GeisShippingOptionService;
            _shippingService = shippingService;
            _countryService = countryService;
            _shippingOptionRepository = shippingOptionRepository;
            _scheduleTaskService = scheduleTaskService;
            _shipmentTracker = shipmentTracker;
            _storeContext = storeContext;
            _zoneResolver = zoneResolver;
        }

        /// <summary>
        /// False keeps the plugin visible in the admin widget list.
        /// </summary>
        public bool HideInWidgetList => false;

         /// <summary>
         /// Localization comes first and the base call comes last, after the settings, options and
         /// task exist.
         /// </summary>
         public override async Task InstallAsync()
        {
            await LocalizationHelper.AddOrUpdateLocalizationAsync<GeisPlugin>(_localizationService, _languageService);

            // Shipping starts disabled, so GetShippingOptionsAsync returns the "disabled" error
            // until it is enabled. The default sizes are used by the package size calculation when
            // it needs them.
            var settings = new GeisSettings
            {
                ApiUrl = "https://gservice.geis.cz/GService.svc",
                ShippingEnabled = false,
                DefaultWeight = 1,
                DefaultHeight = 0.30m,
                DefaultLength = 0.30m,
                DefaultWidth = 0.30m
            };
            await  _settingService.SaveSettingAsync(settings);

            // Fills the option table through the repository, which gives rate calculation
            // something to filter.
            var seeder = new ShippingOptionSeeder(_shippingOptionRepository);
            await seeder.SeedAsync();

            // 900 seconds means a run every 15 minutes. Uninstall finds the task by this same type
            // full name, so the two strings must match.
            await _scheduleTaskService.InsertTaskAsync(new ScheduleTask
            {
                Enabled = true,
                Name = "Geis - shipment status sync",
                Seconds = 900,
                Type = typeof(UpdateGeisShipmentStatusesTask).FullName!
            });
            await base.InstallAsync();
        }

        /// <summary>
        /// An update refreshes only the localization. Settings, seeded options and the scheduled
        /// task are left as they are.
        /// </summary>
        public override async Task UpdateAsync(string currentVersion, string targetVersion)
        {
            await LocalizationHelper.AddOrUpdateLocalizationAsync<GeisPlugin>(_localizationService, _languageService);
            await base.UpdateAsync(currentVersion, targetVersion);
        }

        public override async Task UninstallAsync()
        {

            // Removes the saved settings and every locale resource under the plugin's prefix.
            await _settingService.DeleteSettingAsync<GeisSettings>();
            await _localizationService.DeleteLocaleResourcesAsync("Plugins.Shipping.Geis");

            var task = await _scheduleTaskService.GetTaskByTypeAsync(typeof(UpdateGeisShipmentStatusesTask).FullName!);
            // Skips the delete if the task was already removed, so uninstall still finishes.
            if (task != null)
                await _scheduleTaskService.DeleteTaskAsync(task);

            await base.UninstallAsync();
        }

        /// <summary>
        /// Joins the store's base location with the admin configure route.
        /// </summary>
        public override string GetConfigurationPageUrl() => _webHelper.GetStoreLocation() + "Admin/Geis/Configure";

        /// <summary>
        /// Null means no fixed rate, so rates always come from GetShippingOptionsAsync.
        /// </summary>
        public Task<decimal?> GetFixedRateAsync(GetShippingOptionRequest request) => Task.FromResult<decimal?>(null);

        /// <summary>
        /// Returns the same injected tracker instance on each call.
        /// </summary>
        public async Task<IShipmentTracker> GetShipmentTrackerAsync()
        {
            return await Task.FromResult(_shipmentTracker);
        }

        /// <summary>
        /// Missing items, disabled shipping and missing addresses return an error. An unknown zone
        /// or no matching option returns an empty list with no error. Example: items of 2 kg plus
        /// two items with zero weight and DefaultWeight 1 give 3 kg, because the default is added
        /// once however many items lack a weight.
        /// </summary>
        public async Task<GetShippingOptionResponse> GetShippingOptionsAsync(GetShippingOptionRequest request)
        {
            ArgumentNullException.ThrowIfNull(request);

            var response = new GetShippingOptionResponse();
            if (request.Items == null || !request.Items.Any())
            {
                response.AddError("No shipment items");
                return response;
            }
            var store = await _storeContext.GetCurrentStoreAsync();
            // Settings are loaded for the current store, so each store can enable or disable
            // shipping separately.
            var settings = await _settingService.LoadSettingAsync<GeisSettings>(store.Id);
            if (!settings.ShippingEnabled)
            {
                response.AddError("Geis shipping is disabled");
                return response;
            }

            // If any product has zero or negative weight, DefaultWeight is added to the summed
            // weight of the shipment.
            var totalWeight = request.Items.Any(i => i.Product != null && i.Product.Weight <= decimal.Zero)
                    ? settings.DefaultWeight + await _shippingService.GetTotalWeightAsync(request, true, false)
                    : await _shippingService.GetTotalWeightAsync(request, true, false);

            var shipAddr = request.ShippingAddress;
            if (shipAddr == null)
            {
                response.AddError("Shipping address is required");
                return response;
            }

            // A null CountryId gives a null country and code, which then fails the check below.
            var destCountry = shipAddr.CountryId.HasValue? await _countryService.GetCountryByIdAsync(shipAddr.CountryId.Value) : null;
            var destIso2 = destCountry?.TwoLetterIsoCode;
            var destZip = shipAddr.ZipPostalCode;

            if (string.IsNullOrWhiteSpace(destIso2) || string.IsNullOrWhiteSpace(destZip))
            {
                response.AddError("Destination country/zip missing");
                return response;
            }

            // origin
            var originIso2 = request.CountryFrom?.TwoLetterIsoCode;
            var originZip = request.ZipPostalCodeFrom;
            // The origin comes from the request's sending country and zip, not from the settings.
            if (string.IsNullOrWhiteSpace(originIso2) || string.IsNullOrWhiteSpace(originZip))
            {
                response.AddError("Origin country/zip missing");
                return response;
            }

            // The package size computed here is used only by the options' AllowedDimensionsFormula
            // checks.
            var dimensions = await ShippingDimensionHelper.CalculatePackageDimensionsAsync(request.Items, settings.DefaultLength, settings.DefaultWidth, settings.DefaultHeight);

            // The flow flag is true when SOAP is not configured, and it is passed to the zone
            // resolver with the other query values.
            var isApiFlow = !settings.IsSoapConfigured();
            var zoneRes = await _zoneResolver.ResolveAsync(
                new ZoneQuery(originIso2, originZip, destIso2, destZip, 2, isApiFlow),
                default);

            // An unknown zone ends the method with no options and no error message.
            if (zoneRes.Zone == Models.Enums.GeisZone.Unknown) return response;

            // Countries are compared without regard to case. A missing MinWeight or MaxWeight
            // leaves that side open, so at 3 kg an option with a 0–5 range passes and one with
            // MaxWeight 2 is dropped. A blank formula always passes. Options with no price for the
            // zone are dropped, and the ! in the loop depends on this.
            var options = (await _GeisShippingOptionService.GetAllAsync())
                          .Where(opt => opt.Enabled
                              && string.Equals(destIso2, opt.TargetCountryIso2, StringComparison.OrdinalIgnoreCase)
                              && (!opt.MinWeight.HasValue || totalWeight >= opt.MinWeight.Value)
                              && (!opt.MaxWeight.HasValue || totalWeight <= opt.MaxWeight.Value)
                              && (string.IsNullOrWhiteSpace(opt.AllowedDimensionsFormula)
                                  || ShippingDimensionHelper.EvaluateFormula(opt.AllowedDimensionsFormula, dimensions))
                              && opt.PriceForZone(zoneRes.Zone) != null)
                          .OrderBy(o => o.DisplayOrder)
                          .ToList();

            // No matching option also returns an empty response with no error.
            if (!options.Any()) return response;

            foreach (var opt in options)
            {
                // The name and description are localized for each option.
                var name = await _localizationService.GetLocalizedAsync(opt, x => x.PublicName);
                var description = await _localizationService.GetLocalizedAsync(opt, x => x.PublicDescription);
                var publicRate = opt.PriceForZone(zoneRes.Zone)!.Value;
                // Each option is tagged with the assembly-based system name from GeisDefaults.
                // IsPickupInStore copies the option's PickupPoint flag.
                response.ShippingOptions.Add(new ShippingOption
                {
                    Name = name,
                    Description = description,
                    Rate = publicRate,
                    DisplayOrder = opt.DisplayOrder,
                    IsPickupInStore = opt.PickupPoint,
                    ShippingRateComputationMethodSystemName = GeisDefaults.PluginSystemName
                });
            }

            return response;
        }

        /// <summary>
        /// Only the admin shipment details buttons zone is registered.
        /// </summary>
        public Task<IList<string>> GetWidgetZonesAsync() =>
            Task.FromResult<IList<string>>(new List<string>
            {
                AdminWidgetZones.OrderShipmentDetailsButtons
            });

        /// <summary>
        /// Returns the shipment button component for that zone and null for any other zone.
        /// </summary>
        public Type GetWidgetViewComponent(string widgetZone)
        {
            if (widgetZone == AdminWidgetZones.OrderShipmentDetailsButtons)
                return typeof(ShipmentButtonViewComponent);
            return null;
        }

        /// <summary>
        /// Always returns an empty response and ignores the cart and the address.
        /// </summary>
        public Task<GetPickupPointsResponse> GetPickupPointsAsync(
            IList<ShoppingCartItem> cart,
            Address address)
        {
            return Task.FromResult(new GetPickupPointsResponse());
        }
    }
}
