/*
 * Plugs DPD into nopCommerce as a shipping rate computation method, an admin widget and a pickup
 * point provider. Install adds locale resources, saves default settings with shipping turned off,
 * seeds the shipping option table and registers a recurring status sync task. Uninstall removes
 * the settings, the locale resources and that task. At checkout, GetShippingOptionsAsync reads the
 * current store's settings, works out cart weight and package dimensions, and filters the stored
 * DPD options by enabled flag, weight range, destination country and dimension formula. Only the
 * tier with the lowest weight cap is offered.
 */
using Fendalia.Nop.Utils;
using Fendalia.Plugin.Shipping.DPD.Core.Domain;
using Fendalia.Plugin.Shipping.DPD.Infrastructure;
using Fendalia.Plugin.Shipping.DPD.Infrastructure.Settings;
using Fendalia.Plugin.Shipping.DPD.Infrastructure.Tasks;
using Fendalia.Plugin.Shipping.DPD.Infrastructure.Trackers;
using Fendalia.Plugin.Shipping.DPD.Services.Helpers;
using Fendalia.Plugin.Shipping.DPD.Services.Interfaces;
using Nop.Core;
using Nop.Core.Domain.ScheduleTasks;
using Nop.Core.Domain.Shipping;
using Nop.Data;
using Nop.Services.Cms;
using Nop.Services.Configuration;
using Nop.Services.Directory;
using Nop.Services.Localization;
using Nop.Services.Plugins;
using Nop.Services.ScheduleTasks;
using Nop.Services.Security;
using Nop.Services.Shipping;
using Nop.Services.Shipping.Pickup;
using Nop.Services.Shipping.Tracking;
using Nop.Web.Framework.Infrastructure;

namespace Fendalia.Plugin.Shipping.DPD;

public class DPDPlugin : BasePlugin, IWidgetPlugin, IShippingRateComputationMethod, IPickupPointProvider
{
    private readonly ISettingService _settingService;
    private readonly ILocalizationService _localizationService;
    private readonly ILanguageService _languageService;
    private readonly IWebHelper _webHelper;
    private readonly IPermissionService _permissionService;
    private readonly IDPDShippingOptionService _dpdShippingOptionService;
    private readonly IShippingService _shippingService;
    private readonly ICountryService _countryService;
    private readonly IRepository<DPDShippingOption> _shippingOptionRepository;
    private readonly IScheduleTaskService _scheduleTaskService;
    private readonly DPDShipmentTracker _shipmentTracker;
    private readonly IStoreContext _storeContext;
    public DPDPlugin(ISettingService settingService,
        ILocalizationService localizationService,
        ILanguageService languageService,
        IWebHelper webHelper,
        IPermissionService permissionService,
        IDPDShippingOptionService dpdShippingOptionService,
        IShippingService shippingService,
        ICountryService countryService,
        IRepository<DPDShippingOption> shippingOptionRepository,
        IScheduleTaskService scheduleTaskService,
        DPDShipmentTracker shipmentTracker,
        IStoreContext storeContext)
    {
        _settingService = settingService;
        _localizationService = localizationService;
        _languageService = languageService;
        _webHelper = webHelper;
        _permissionService = permissionService;
        _dpdShippingOptionService = dpdShippingOptionService;
        _shippingService = shippingService;
        _countryService = countryService;
        _shippingOptionRepository = shippingOptionRepository;
        _scheduleTaskService = scheduleTaskService;
        _shipmentTracker = shipmentTracker;
        _storeContext = storeContext;
    }

    /// <summary>
    /// False keeps the plugin listed among widgets in admin.
    /// </summary>
    public bool HideInWidgetList => false;

    /// <summary>
    /// Locale resources, settings, seeded options and the scheduled task are created before the
    /// base install runs last.
    /// </summary>
    public override async Task InstallAsync()
    {
        await LocalizationHelper.AddOrUpdateLocalizationAsync<DPDPlugin>(_localizationService, _languageService);

        // Shipping starts disabled so nothing is offered until an admin configures it.
        // DefaultWeight is later added to the cart weight when a product has no weight. The three
        // dimension defaults are passed to the dimension helper at checkout.
        var settings = new DPDSettings { GeoApiURL = DPDDefaults.DPDGeoApiDefaultUrl, ShippingEnabled = false, DefaultWeight = 1, DefaultHeight = .30M, DefaultWidth = .30M, DefaultLength = .30M };
        await  _settingService.SaveSettingAsync(settings);

        // Fills the DPDShippingOption table through the injected repository.
        var seeder = new ShippingOptionSeeder(_shippingOptionRepository);
        await seeder.SeedAsync();

        // The task is stored under the task class's full type name, the same key UninstallAsync
        // uses to find it again.
        await _scheduleTaskService.InsertTaskAsync(new()
        {
            Enabled = true,
            Name = "DPD - shipment status sync",
            Seconds = 900, // 15 minut = 900 sekund
            Type = typeof(UpdateDpdShipmentStatusesTask).FullName
        });

        await base.InstallAsync();
    }

    public override async Task UpdateAsync(string currentVersion, string targetVersion)
    {
        // Re-running the resource import on update brings in strings added by the newer version.
        await LocalizationHelper.AddOrUpdateLocalizationAsync<DPDPlugin>(_localizationService, _languageService);
        await base.UpdateAsync(currentVersion, targetVersion);
    }

    public override async Task UninstallAsync()
    {
        await _settingService.DeleteSettingAsync<DPDSettings>();
        // Removes every locale resource whose name starts with the plugin's resource prefix.
        await _localizationService.DeleteLocaleResourcesAsync("Plugins.Shipping.DPD");

        var task = await _scheduleTaskService.GetTaskByTypeAsync(typeof(UpdateDpdShipmentStatusesTask).FullName);
        // The null check lets uninstall finish when the task was already deleted by hand.
        if (task != null)
            await _scheduleTaskService.DeleteTaskAsync(task);

        await base.UninstallAsync();
    }

    public override string GetConfigurationPageUrl()
    {
        // Builds the admin configure URL by appending to the store location, which nopCommerce
        // returns with a trailing slash.
        return $"{_webHelper.GetStoreLocation()}Admin/DPD/Configure";
    }

    /// <summary>
    /// Returning null means no flat rate, so prices come from the per-option rates built in
    /// GetShippingOptionsAsync.
    /// </summary>
    public Task<decimal?> GetFixedRateAsync(GetShippingOptionRequest request) => Task.FromResult<decimal?>(null);

    public async Task<IShipmentTracker> GetShipmentTrackerAsync()
    {
        // Hands back the tracker injected into the constructor; no new instance is made per call.
        return await Task.FromResult(_shipmentTracker);
    }

    public async Task<GetShippingOptionResponse> GetShippingOptionsAsync(GetShippingOptionRequest request)
    {
        // A null request throws, while an empty cart is reported as an error inside the response.
        ArgumentNullException.ThrowIfNull(request);

        var response = new GetShippingOptionResponse();

        if (request.Items == null || !request.Items.Any())
        {
            response.AddError("No shipment items");
            return response;
        }

        var storeId = (await _storeContext.GetCurrentStoreAsync()).Id;

        // Settings are loaded for the current store, so per-store overrides of ShippingEnabled and
        // the defaults apply.
        var settings = await _settingService.LoadSettingAsync<DPDSettings>(storeId);
        if (!settings.ShippingEnabled)
        {
            response.AddError("DPD shipping is disabled");
            return response;
        }

        // All stored options are loaded and then filtered in memory below.
        var options = await _dpdShippingOptionService.GetAllAsync();

        // If any product has zero or negative weight, the default weight is added to the summed
        // weight of the cart.
        var totalWeight = request.Items.Any(i => i.Product != null && i.Product.Weight <= 0)
            ? settings.DefaultWeight + await _shippingService.GetTotalWeightAsync(request)
            : await _shippingService.GetTotalWeightAsync(request);

        // A missing address or country id becomes 0 in the lookup below. No country is found for
        // it, so the ISO check in the filter rejects every option and the response comes back
        // empty without an error.
        var countryId = request.ShippingAddress?.CountryId;

        var country = await _countryService.GetCountryByIdAsync(countryId ?? 0);

        // Dimensions are computed once from the cart items, using the configured defaults, and
        // reused for every option's formula.
        var dimensions = ShippingDimensionHelper.CalculatePackageDimensionsAsync(
            request.Items,
            settings.DefaultLength,
            settings.DefaultWidth,
            settings.DefaultHeight);

        // A null MinWeight or MaxWeight means that side has no limit, and both bounds are
        // inclusive. For example, a 5 kg cart passes MaxWeight 5. The country match ignores case,
        // and a blank formula places no limit on dimensions.
        var filteredOptions = options
            .Where(opt =>
                opt.Enabled &&
                (!opt.MinWeight.HasValue || totalWeight >= opt.MinWeight.Value) &&
                (!opt.MaxWeight.HasValue || totalWeight <= opt.MaxWeight.Value) &&
                !string.IsNullOrWhiteSpace(country?.TwoLetterIsoCode) &&
                string.Equals(country.TwoLetterIsoCode, opt.TargetCountryIso2, StringComparison.OrdinalIgnoreCase) &&
                (string.IsNullOrWhiteSpace(opt.AllowedDimensionsFormula) || ShippingDimensionHelper.EvaluateFormula(opt.AllowedDimensionsFormula, dimensions))
            )
            .ToList();

        // No matching option gives an empty response with no error, so checkout simply shows no
        // DPD choices.
        if (!filteredOptions.Any())
            return response;

        // Only the tier with the smallest MaxWeight is offered, e.g. with caps 5, 10 and 20 kg all
        // fitting a 3 kg cart, only the 5 kg options are shown. If every matching option has a
        // null MaxWeight, the uncapped options are offered.
        decimal? minMaxWeight = filteredOptions
            .Where(x => x.MaxWeight.HasValue)
            .Min(x => x.MaxWeight);

        // Min over nullable decimals returns null, rather than throwing, when no option has a cap.
        // Comparing with == then picks exactly the options whose MaxWeight is null.
        var minWeightOptions = filteredOptions
            .Where(x => x.MaxWeight == minMaxWeight)
            .ToList();

        foreach (var opt in minWeightOptions)
        {
            // Name and description are localized for the current working language, falling back to
            // the stored values.
            var name = await _localizationService.GetLocalizedAsync(opt, x => x.PublicName);
            var description = await _localizationService.GetLocalizedAsync(opt, x => x.PublicDescription);

            // Rate is the option's stored price, not calculated from weight. The system name ties
            // the chosen option back to this plugin.
            var option = new ShippingOption
            {
                Name = name,
                Description = description,
                Rate = opt.Price,
                DisplayOrder = opt.DisplayOrder,
                IsPickupInStore = opt.PickupPoint,
                ShippingRateComputationMethodSystemName = DPDDefaults.PluginSystemName
            };
            response.ShippingOptions.Add(option);
        }

        return response;
    }

    public Task<IList<string>> GetWidgetZonesAsync()
    {
        // The plugin only renders in the admin order shipment details buttons zone.
        return Task.FromResult<IList<string>>([AdminWidgetZones.OrderShipmentDetailsButtons]);
    }

    public Type GetWidgetViewComponent(string widgetZone)
    {
        // Any other zone gets null, so nothing is rendered there.
        if (widgetZone == AdminWidgetZones.OrderShipmentDetailsButtons)
        {
            return typeof(Presentation.ViewComponents.ShipmentButtonViewComponent);
        }

        return null;
    }

    public Task<GetPickupPointsResponse> GetPickupPointsAsync(
        IList<global::Nop.Core.Domain.Orders.ShoppingCartItem> cart,
        global::Nop.Core.Domain.Common.Address address)
    {
        // Always returns an empty response with no points and no errors.
        return Task.FromResult(new GetPickupPointsResponse());
    }
}
