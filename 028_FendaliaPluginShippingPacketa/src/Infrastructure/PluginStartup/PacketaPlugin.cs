/*
 * Packeta shipping plugin for nopCommerce, acting as a shipping rate method, an admin widget and a
 * pickup-point provider. Install writes localization, default settings, seeded shipping options
 * and a status-sync schedule task. Uninstall removes the settings, resources and task. At
 * checkout, GetShippingOptionsAsync loads the store's settings and stored options. It filters them
 * by total weight, destination country and a dimension formula, then turns the helper's selection
 * into priced ShippingOption entries. Pickup points, fixed rates and the widget view component
 * only return fixed or empty values; tracking comes from the injected PacketaShipmentTracker.
 */
using Fendalia.Plugin.Shipping.Packeta.Core.Domain;
using Fendalia.Plugin.Shipping.Packeta.Infrastructure.Settings;
using Fendalia.Plugin.Shipping.Packeta.Infrastructure.Tasks;
using Fendalia.Plugin.Shipping.Packeta.Infrastructure.Trackers;
using Fendalia.Plugin.Shipping.Packeta.Services.Helpers;
using Fendalia.Plugin.Shipping.Packeta.Services.Interfaces;
using Fendalia.Plugin.Shipping.PPL.Services.Helpers;
using Fendalia.Nop.Utils;
using Nop.Core;
using Nop.Core.Domain.Cms;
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
using Nop.Services.Shipping;
using Nop.Services.Shipping.Pickup;
using Nop.Services.Shipping.Tracking;
using Nop.Web.Framework.Infrastructure;

namespace Fendalia.Plugin.Shipping.Packeta.Infrastructure.PluginStartup;

public class PacketaPlugin(
    ISettingService settingService,
    ILocalizationService localizationService,
    ILanguageService languageService,
    IWebHelper webHelper,
    IPacketaShippingOptionService packetaShippingOptionService,
    IShippingService shippingService,
    ICountryService countryService,
    IScheduleTaskService scheduleTaskService,
    IRepository<PacketaShippingOption> shippingOptionRepository,
    PacketaShipmentTracker shipmentTracker,
    IStoreContext storeContext)
    : BasePlugin, IWidgetPlugin, IShippingRateComputationMethod, IPickupPointProvider
{
    private readonly ISettingService _settingService = settingService;
    private readonly ILocalizationService _localizationService = localizationService;
    private readonly ILanguageService _languageService = languageService;
    private readonly IWebHelper _webHelper = webHelper;
    private readonly IPacketaShippingOptionService _packetaShippingOptionService = packetaShippingOptionService;
    private readonly IShippingService _shippingService = shippingService;
    private readonly ICountryService _countryService = countryService;
    private readonly IScheduleTaskService _scheduleTaskService = scheduleTaskService;
    private readonly IRepository<PacketaShippingOption> _shippingOptionRepository = shippingOptionRepository;

    private readonly PacketaShipmentTracker _shipmentTracker = shipmentTracker;
    private readonly IStoreContext _storeContext = storeContext;

    #region Methods

    /// Indicates whether to hide this plugin on the widget list page in the admin area
    public bool HideInWidgetList => false;

    /// Install plugin
    public override async Task InstallAsync()
    {
        await LocalizationHelper.AddOrUpdateLocalizationAsync<PacketaPlugin>(_localizationService, _languageService);

        // Shipping starts disabled, so GetShippingOptionsAsync returns an error response until an
        // admin turns it on. The default dimensions are used by the package dimension helper.
        var settings = new PacketaSettings
        {
            ApiUrl = PacketaDefaults.PacketaApiUrl,
            ShippingEnabled = false,
            DefaultWeight = 1,
            DefaultHeight = (decimal)0.3,
            DefaultLength = (decimal)0.3,
            DefaultWidth = (decimal)0.3,
            DefaultCountryId = 57,
            UseDimensions = true,
            DeleteOnCancel = false,
            LabelFormat = Fendalia.Plugin.Shipping.Packeta.Core.Enums.LabelFormat.A6_A4
        };
        await _settingService.SaveSettingAsync(settings);

        var seeder = new ShippingOptionSeeder(_shippingOptionRepository);
        await seeder.SeedAsync();

        // The task runs every 900 seconds. Its Type is the task class's full name, which is the
        // same key UninstallAsync uses to find it again.
        await _scheduleTaskService.InsertTaskAsync(new ScheduleTask
        {
            Enabled = true,
            Name = "Packeta - shipment status sync",
            Seconds = 900,
            Type = typeof(UpdatePacketaStatusesTask).FullName!
        });

        await base.InstallAsync();
    }

    /// <summary>Update plugin.</summary>
    public override async Task UpdateAsync(string currentVersion, string targetVersion)
    {
        await LocalizationHelper.AddOrUpdateLocalizationAsync<PacketaPlugin>(_localizationService, _languageService);
        await base.UpdateAsync(currentVersion, targetVersion);
    }

    public override async Task UninstallAsync()
    {
        await _settingService.DeleteSettingAsync<PacketaSettings>();
        await _localizationService.DeleteLocaleResourcesAsync("Plugins.Shipping.Packeta");

        // The lookup uses the same FullName string that InstallAsync stored. If either side
        // changed, the task would be left behind after uninstall.
        var syncTask = await _scheduleTaskService.GetTaskByTypeAsync(typeof(UpdatePacketaStatusesTask).FullName!);
        if (syncTask != null)
            await _scheduleTaskService.DeleteTaskAsync(syncTask);

        await base.UninstallAsync();
    }

    public override string GetConfigurationPageUrl()
    {
        // The path is added to the store URL, which ends with a slash, so the path itself has no
        // leading slash.
        return _webHelper.GetStoreLocation() + "Admin/Packeta/Configure";
    }

    public async Task<GetShippingOptionResponse> GetShippingOptionsAsync(GetShippingOptionRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);
        var response = new GetShippingOptionResponse();

        // A null or empty cart is reported as an error before any settings or database access.
        if (request.Items == null || !request.Items.Any())
        {
            response.AddError("No shipment items");
            return response;
        }

        var store = await _storeContext.GetCurrentStoreAsync();
        // Settings are loaded per store, so a store-level override of ShippingEnabled or the
        // defaults applies here.
        var settings = await _settingService.LoadSettingAsync<PacketaSettings>(store.Id);

        if (!settings.ShippingEnabled)
        {
            response.AddError("Packeta shipping is disabled");
            return response;
        }

        var options = (await _packetaShippingOptionService.GetAllAsync()).ToList();

        // If any product has zero or negative weight, the default weight is added to the package weight
        decimal totalWeight = request.Items.Any(i => i.Product is { Weight: <= 0 })
            ? settings.DefaultWeight + await _shippingService.GetTotalWeightAsync(request, true)
            : await _shippingService.GetTotalWeightAsync(request, true);

        // Country id 0 is used when there is no shipping address. If no country with an ISO code
        // results, the filter below drops every option.
        var country = await _countryService.GetCountryByIdAsync(request.ShippingAddress?.CountryId ?? 0);

        var dimensions = ShippingDimensionHelper.CalculatePackageDimensionsAsync(
            request.Items,
            settings.DefaultLength,
            settings.DefaultWidth,
            settings.DefaultHeight
        );

        // An option stays if it is enabled and its optional weight bounds include totalWeight. Its
        // country must match the address ISO code, ignoring case, and its formula, if any, must
        // accept the package dimensions. Example: the items weigh 2.5 and one has weight 0 with
        // DefaultWeight 1, giving 3.5. Then an option with MaxWeight 5 stays, while one with
        // MaxWeight 3 is dropped.
        var filtered = options.Where(opt =>
                opt.Enabled &&
                (!opt.MinWeight.HasValue || totalWeight >= opt.MinWeight) &&
                (!opt.MaxWeight.HasValue || totalWeight <= opt.MaxWeight) &&
                !string.IsNullOrWhiteSpace(country?.TwoLetterIsoCode) &&
                string.Equals(country.TwoLetterIsoCode, opt.TargetCountryIso2, StringComparison.OrdinalIgnoreCase) &&
                (string.IsNullOrWhiteSpace(opt.AllowedDimensionsFormula) || ShippingDimensionHelper.EvaluateFormula(opt.AllowedDimensionsFormula, dimensions)))
            .ToList();

        // With no matching option, the response holds neither options nor errors, so Packeta
        // simply offers nothing for this cart.
        if (!filtered.Any())
            return response;

        // The helper gets the filtered options, the cart weight, PickupPoint as the grouping key
        // and MaxWeight as the bound. Only the options it returns are offered.
        var tightest = ShippingOptionSelectionHelper.SelectTightestPerType(
            filtered,
            totalWeight,
            x => x.PickupPoint,
            x => x.MaxWeight);

        foreach (var opt in tightest)
        {
            var name = await _localizationService.GetLocalizedAsync(opt, x => x.PublicName);
            var description = await _localizationService.GetLocalizedAsync(opt, x => x.PublicDescription);

            // The rate is the option's stored Price as is, and pickup-point options are marked
            // IsPickupInStore.
            var option = new ShippingOption
            {
                Name = name,
                Description = description,
                Rate = opt.Price,
                DisplayOrder = opt.DisplayOrder,
                IsPickupInStore = opt.PickupPoint,
                ShippingRateComputationMethodSystemName = PacketaDefaults.PluginSystemName
            };

            response.ShippingOptions.Add(option);
        }

        return response;
    }

    public Task<decimal?> GetFixedRateAsync(GetShippingOptionRequest request)
    {
        // Null means no fixed rate; rates only come from GetShippingOptionsAsync.
        return Task.FromResult<decimal?>(null);
    }

    public async Task<IShipmentTracker> GetShipmentTrackerAsync()
    {
        return await Task.FromResult(_shipmentTracker);
    }

    public Task<IList<string>> GetWidgetZonesAsync()
    {
        return Task.FromResult<IList<string>>(new List<string>
        {
            AdminWidgetZones.OrderShipmentDetailsButtons
        });
    }

    public Type GetWidgetViewComponent(string widgetZone)
    {
        if (widgetZone == AdminWidgetZones.OrderShipmentDetailsButtons)
            return typeof(Presentation.ViewComponents.ShipmentButtonViewComponent);

        // Zones other than the shipment-details buttons zone get no component.
        return null!;
    }

    public Task<GetPickupPointsResponse> GetPickupPointsAsync(
        IList<ShoppingCartItem> cart, Address address)
    {
        // Always an empty response; this provider offers no pickup points through this call.
        return Task.FromResult(new GetPickupPointsResponse());
    }

    #endregion
}
