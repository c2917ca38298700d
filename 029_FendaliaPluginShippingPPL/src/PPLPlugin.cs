/*
 * Connects the PPL carrier to nopCommerce in three ways: as a shipping rate method, as an admin
 * widget and as a pickup point provider. Installing saves default settings with shipping switched
 * off, seeds shipping options and registers a status sync task. Uninstalling removes the settings,
 * the locale resources and that task. At checkout, GetShippingOptionsAsync loads the stored
 * options and drops any whose weight range, destination country or dimension formula does not fit
 * the cart. Of the options that remain, it returns only those with the smallest maximum weight,
 * with localized names and descriptions. The widget adds a button component to the admin order
 * shipment details, and the pickup point lookup returns an empty response.
 */
using Fendalia.Nop.Utils;
using Fendalia.Plugin.Shipping.PPL.Components;
using Fendalia.Plugin.Shipping.PPL.Domain;
using Fendalia.Plugin.Shipping.PPL.Helpers;
using Fendalia.Plugin.Shipping.PPL.Models.Enums;
using Fendalia.Plugin.Shipping.PPL.Services;
using Fendalia.Plugin.Shipping.PPL.Services.Tasks;
using Nop.Core;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Orders;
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
namespace Fendalia.Plugin.Shipping.PPL;

public class PPLPlugin : BasePlugin, IWidgetPlugin, IShippingRateComputationMethod, IPickupPointProvider
{
    private readonly ISettingService _settingService;
    private readonly ILocalizationService _localizationService;
    private readonly ILanguageService _languageService;
    private readonly IWebHelper _webHelper;
    private readonly IPermissionService _permissionService;
    private readonly IPPLShippingOptionService _pplShippingOptionService;
    private readonly IShippingService _shippingService;
    private readonly ICountryService _countryService;
    private readonly IRepository<PPLShippingOption> _shippingOptionRepository;
    private readonly IScheduleTaskService _scheduleTaskService;
    private readonly PPLShipmentTracker _shipmentTracker;
    
    private readonly IStoreContext _storeContext;
    public PPLPlugin(ISettingService settingService,
        ILocalizationService localizationService,
        ILanguageService languageService,
        IWebHelper webHelper,
        IPermissionService permissionService,
        IPPLShippingOptionService pplShippingOptionService,
        IShippingService shippingService,
        ICountryService countryService,
        IRepository<PPLShippingOption> shippingOptionRepository,
        IScheduleTaskService scheduleTaskService,
        PPLShipmentTracker shipmentTracker,
        IStoreContext storeContext)
    {
        _settingService = settingService;
        _localizationService = localizationService;
        _languageService = languageService;
        _webHelper = webHelper;
        _permissionService = permissionService;
        _pplShippingOptionService = pplShippingOptionService;
        _shippingService = shippingService;
        _countryService = countryService;
        _shippingOptionRepository= shippingOptionRepository;
        _scheduleTaskService = scheduleTaskService;
        _shipmentTracker = shipmentTracker;
        _storeContext = storeContext;
    }
    
    public bool HideInWidgetList => false;

    public override async Task InstallAsync()
    {
        // Adds or updates the locale resources keyed by this plugin type before anything else is
        // stored.
        await LocalizationHelper.AddOrUpdateLocalizationAsync<PPLPlugin>(_localizationService, _languageService);
        // Shipping starts disabled, so GetShippingOptionsAsync returns only an error until an
        // admin enables it in the store settings.
        var settings = new PPLSettings
        {
            ApiUrl = "https://api-dev.dhl.com/ecs/ppl/myapi2",
            ShippingEnabled = false,
            DefaultWeight = 1,
            DefaultHeight = 0.30M,
            DefaultLength = 0.30M,
            DefaultWidth = 0.30M,
        };
        await _settingService.SaveSettingAsync(settings);
        var seeder = new ShippingOptionSeeder(_shippingOptionRepository);
        await seeder.SeedAsync();
        // The task runs every 900 seconds (15 minutes). It is identified by the full type name of
        // UpdatePPLStatusesTask, and UninstallAsync looks it up by that same name.
        await _scheduleTaskService.InsertTaskAsync(new ScheduleTask
        {
            Enabled = true,
            Name = "PPL - shipment status sync",
            Seconds = 900,
            Type = typeof(UpdatePPLStatusesTask).FullName!
        });
        await base.InstallAsync();
    }

    public override async Task UpdateAsync(string currentVersion, string targetVersion)
    {
        // An update only refreshes localization; settings, options and the task stay as they are.
        await LocalizationHelper.AddOrUpdateLocalizationAsync<PPLPlugin>(_localizationService, _languageService);
        await base.UpdateAsync(currentVersion, targetVersion);
    }

    public override async Task UninstallAsync()
    {
        await _settingService.DeleteSettingAsync<PPLSettings>();
        // Removes every locale resource whose key starts with this prefix.
        await _localizationService.DeleteLocaleResourcesAsync("Plugins.Shipping.PPL");
        var task = await _scheduleTaskService.GetTaskByTypeAsync(typeof(UpdatePPLStatusesTask).FullName!);
        // If the task was already removed, uninstalling still goes ahead without error.
        if (task != null)
        {
            await _scheduleTaskService.DeleteTaskAsync(task);
        }
        await base.UninstallAsync();
    }
    
    public override string GetConfigurationPageUrl()
    {
        return $"{_webHelper.GetStoreLocation()}Admin/PPL/Configure";
    }

    public Task<decimal?> GetFixedRateAsync(GetShippingOptionRequest request)
    {
        // Returns null for every request, so no fixed rate is offered and prices come only from
        // GetShippingOptionsAsync.
        return Task.FromResult<decimal?>(null);
    }

    public async Task<IShipmentTracker> GetShipmentTrackerAsync()
    {
        return await Task.FromResult(_shipmentTracker);
    }

    public async Task<GetShippingOptionResponse> GetShippingOptionsAsync(GetShippingOptionRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);

        var response = new GetShippingOptionResponse();

        // An empty or missing item list is reported as an error, not as an empty option list.
        if (request.Items == null || !request.Items.Any())
        {
            response.AddError("No shipment items");
            return response;
        }

        var store = await _storeContext.GetCurrentStoreAsync();
        // Settings are read for the current store, so each store can enable PPL and set its
        // defaults separately.
        var settings = await _settingService.LoadSettingAsync<PPLSettings>(store.Id);
        
        if (!settings.ShippingEnabled)
        {
            response.AddError("PPL shipping is disabled");
            return response;
        }
        
        var options = await _pplShippingOptionService.GetAllAsync();
        
        // If any product has zero or negative weight, the default weight is added to the summed
        // weight. For example, items of 3 and 0 give 4.
        var totalWeight = request.Items.Any(i => i.Product != null && i.Product.Weight <= 0)
            ? settings.DefaultWeight + await _shippingService.GetTotalWeightAsync(request)
            : await _shippingService.GetTotalWeightAsync(request);
        // With no shipping address, id 0 is passed. If the lookup gives no country or a blank ISO
        // code, every option fails the filter below.
        var country = await _countryService.GetCountryByIdAsync(request.ShippingAddress?.CountryId ?? 0);
        var dimensions = ShippingDimensionHelper.CalculatePackageDimensionsAsync(request.Items, settings.DefaultLength,
            settings.DefaultWidth, settings.DefaultHeight);
        // A null MinWeight or MaxWeight leaves that bound open, and a blank formula means there is
        // no dimension limit. For example, a total of 4 passes an option with bounds 2–5 but fails
        // one with MaxWeight 3.
        var filtered = options.Where(opt =>
                opt.Enabled &&
                (!opt.MinWeight.HasValue || totalWeight >= opt.MinWeight.Value) &&
                (!opt.MaxWeight.HasValue || totalWeight <= opt.MaxWeight.Value) &&
                !string.IsNullOrWhiteSpace(country?.TwoLetterIsoCode) &&
                string.Equals(country.TwoLetterIsoCode, opt.TargetCountryIso2, StringComparison.OrdinalIgnoreCase) &&
                (string.IsNullOrWhiteSpace(opt.AllowedDimensionsFormula) ||
                ShippingDimensionHelper.EvaluateFormula(opt.AllowedDimensionsFormula, dimensions))
                )
            .ToList();

        // When nothing matches, the response has neither options nor an error.
        if (!filtered.Any())
            return response;
        
        
        // LINQ Min over nullable values skips nulls. For MaxWeight values 5, 10 and null it gives
        // 5, and if every value is null it gives null.
        var minMaxWeight = filtered.Min(x => x.MaxWeight);

        // All options tied at the smallest maximum weight are kept. When that minimum is null,
        // only options without a maximum match.
        var minOptions = filtered.Where(x => x.MaxWeight == minMaxWeight).ToList();

        foreach (var opt in minOptions)
        {
            //localization
            var name = await _localizationService.GetLocalizedAsync(opt, x => x.PublicName);
            var desc = await _localizationService.GetLocalizedAsync(opt, x => x.PublicDescription);

            var so = new ShippingOption
            {
                Name = name, 
                Description = desc,
                Rate = opt.Price,
                DisplayOrder = opt.DisplayOrder,
                IsPickupInStore = opt.PickupPoint,
                ShippingRateComputationMethodSystemName = PPLDefaults.PluginSystemName
            };
            response.ShippingOptions.Add(so);
        }

        return response;
    }

    public Task<IList<string>> GetWidgetZonesAsync()
    {
        // The plugin registers only the admin shipment details button zone.
        return Task.FromResult<IList<string>>(new List<string> {AdminWidgetZones.OrderShipmentDetailsButtons});
    }

    public Type GetWidgetViewComponent(string widgetZone)
    {
        if (widgetZone == AdminWidgetZones.OrderShipmentDetailsButtons)
            return typeof(ShipmentButtonViewComponent);
        // Any other zone gets no component.
        return null!;
    }

    public Task<GetPickupPointsResponse> GetPickupPointsAsync(IList<ShoppingCartItem> cart, Address address)
    {
        // Always returns an empty response, so this provider lists no pickup points.
        return Task.FromResult(new GetPickupPointsResponse());
    }

}
