/*
 * Plugs Packeta into nopCommerce as a shipping rate method, an admin widget and a pickup point
 * provider. Install writes localization, default settings, seeded shipping options and a
 * status-sync schedule task. Uninstall removes the settings, the locale resources and that task.
 * At checkout, GetShippingOptionsAsync loads the per-store settings and the stored Packeta
 * options, then works out cart weight and package dimensions. It keeps the options that match on
 * weight, destination country and dimension formula, and offers those with the lowest weight cap.
 * Tracking goes to the injected PacketaShipmentTracker, and the admin shipment-details zone gets a
 * button view component.
 */
using Fendalia.Nop.Shipping;
using System.Linq;
using Fendalia.Nop.Utils;
using Fendalia.Plugin.Shipping.Packeta.Components;
using Fendalia.Plugin.Shipping.Packeta.Domain;
using Fendalia.Plugin.Shipping.Packeta.Helpers;
using Fendalia.Plugin.Shipping.Packeta.Models.Enums;
using Fendalia.Plugin.Shipping.Packeta.Services;
using Fendalia.Plugin.Shipping.Packeta.Services.Tasks;
using Microsoft.AspNetCore.Routing;
using Nop.Core;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Shipping;
using Nop.Core.Domain.ScheduleTasks;
using Nop.Services.Cms;
using Nop.Services.Configuration;
using Nop.Services.Directory;
using Nop.Services.Localization;
using Nop.Services.Plugins;
using Nop.Services.Shipping;
using Nop.Services.Shipping.Pickup;
using Nop.Services.Shipping.Tracking;
using Nop.Services.ScheduleTasks;
using Nop.Services.Common;
using Nop.Services.Stores;
using Nop.Web.Framework.Infrastructure;
using Nop.Data;
using Nop.Core.Domain.Stores;

namespace Fendalia.Plugin.Shipping.Packeta;

public class PacketaPlugin : BasePlugin, IWidgetPlugin, IShippingRateComputationMethod, IPickupPointProvider
{
    public bool HideInWidgetList => false;

    private readonly ISettingService _settingService;
    private readonly ILocalizationService _localizationService;
    private readonly ILanguageService _languageService;
    private readonly IWebHelper _webHelper;
    private readonly IPacketaShippingOptionService _packetaShippingOptionService;
    private readonly IShippingService _shippingService;
    private readonly ICountryService _countryService;
    private readonly IScheduleTaskService _scheduleTaskService;
    private readonly IRepository<PacketaShippingOption> _shippingOptionRepository;
    private readonly PacketaShipmentTracker _shipmentTracker;
    private readonly IStoreContext _storeContext;

    public PacketaPlugin(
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
    {
        _settingService = settingService;
        _localizationService = localizationService;
        _languageService = languageService;
        _webHelper = webHelper;
        _packetaShippingOptionService = packetaShippingOptionService;
        _shippingService = shippingService;
        _countryService = countryService;
        _scheduleTaskService = scheduleTaskService;
        _shippingOptionRepository = shippingOptionRepository;
        _shipmentTracker = shipmentTracker;
        _storeContext = storeContext;
    }

    public override async Task InstallAsync()
    {
        await LocalizationHelper.AddOrUpdateLocalizationAsync<PacketaPlugin>(_localizationService, _languageService);

        // Shipping starts disabled, so GetShippingOptionsAsync answers with an error until an
        // admin turns it on.
        var settings = new PacketaSettings
        {
            ApiUrl = PacketaDefaults.PacketaApiUrl,
            ShippingEnabled = false,
            DefaultWeight = 1,
            DefaultHeight = 0.30m,
            DefaultLength = 0.30m,
            DefaultWidth = 0.30m,
            DefaultCountryId = 57,
            UseDimensions = true,
            DeleteOnCancel = false,
            LabelFormat = LabelFormat.A6_A4,
        };
        await _settingService.SaveSettingAsync(settings);

        var seeder = new ShippingOptionSeeder(_shippingOptionRepository);
        await seeder.SeedAsync();

        // Runs UpdatePacketaStatusesTask every 900 seconds, which is every 15 minutes. The task is
        // stored under the type's full name, and UninstallAsync uses that name to find it again.
        await _scheduleTaskService.InsertTaskAsync(new ScheduleTask
        {
            Enabled = true,
            Name = "Packeta - shipment status sync",
            Seconds = 900,
            Type = typeof(UpdatePacketaStatusesTask).FullName!
        });

        await base.InstallAsync();
    }

    public override async Task UpdateAsync(string currentVersion, string targetVersion)
    {
        // Localization is re-applied on a version update so that new or changed resource strings
        // reach existing installs. Settings and seeded options are left as they are.
        await LocalizationHelper.AddOrUpdateLocalizationAsync<PacketaPlugin>(_localizationService, _languageService);
        await base.UpdateAsync(currentVersion, targetVersion);
    }

    public override async Task UninstallAsync()
    {
        await _settingService.DeleteSettingAsync<PacketaSettings>();
        // Removes every resource whose name starts with this prefix, not one exact key.
        await _localizationService.DeleteLocaleResourcesAsync($"Plugins.Shipping.Packeta");

        var task = await _scheduleTaskService.GetTaskByTypeAsync(typeof(UpdatePacketaStatusesTask).FullName!);
        // A missing task is skipped, so uninstall still completes.
        if (task is not null)
            await _scheduleTaskService.DeleteTaskAsync(task);

        await base.UninstallAsync();
    }

    public override string GetConfigurationPageUrl() =>
        _webHelper.GetStoreLocation() + "Admin/Packeta/Configure";

    public async Task<GetShippingOptionResponse> GetShippingOptionsAsync(GetShippingOptionRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);
        var response = new GetShippingOptionResponse();

        // A null or empty cart gives an error response, not just an empty option list.
        if (request.Items == null || !request.Items.Any())
        {
            response.AddError("No shipment items");
            return response;
        }

        var store = await _storeContext.GetCurrentStoreAsync();
        // Settings are read for the current store, so ShippingEnabled, DefaultWeight and the
        // default dimensions can differ between stores.
        var settings = await _settingService.LoadSettingAsync<PacketaSettings>(store.Id);

        if (!settings.ShippingEnabled)
        {
            response.AddError("Packeta shipping is disabled");
            return response;
        }

        var options = await _packetaShippingOptionService.GetAllAsync();

        decimal totalWeight;
        // If even one product has no weight, DefaultWeight is added to the cart weight. For example,
        // items of 2 kg and 0 kg give a weight of 3.
        if (request.Items.Any(i => i.Product != null && i.Product.Weight <= 0))
        {
            totalWeight = settings.DefaultWeight + await _shippingService.GetTotalWeightAsync(request);
        }
        else
        {
            totalWeight = await _shippingService.GetTotalWeightAsync(request);
        }

        // With no shipping address, country id 0 is looked up. If that finds no country, the ISO
        // check below rejects every option and the response comes back empty.
        var country = await _countryService.GetCountryByIdAsync(request.ShippingAddress?.CountryId ?? 0);
        var dimensions = ShippingDimensionHelper.CalculatePackageDimensionsAsync(
            request.Items,
            settings.DefaultLength,
            settings.DefaultWidth,
            settings.DefaultHeight);

        // Weight bounds are inclusive and either one may be absent. For example, MinWeight 2 and
        // MaxWeight 5 accept a cart of 2 or 5 but not 5.5. The country must equal
        // TargetCountryIso2, ignoring case. An empty AllowedDimensionsFormula means there is no
        // size limit.
        var suitableOptions = options.Where(opt =>
            opt.Enabled &&
            (!opt.MinWeight.HasValue || totalWeight >= opt.MinWeight.Value) &&
            (!opt.MaxWeight.HasValue || totalWeight <= opt.MaxWeight.Value) &&
            !string.IsNullOrWhiteSpace(country?.TwoLetterIsoCode) &&
            string.Equals(country.TwoLetterIsoCode, opt.TargetCountryIso2, StringComparison.OrdinalIgnoreCase) &&
            (
                string.IsNullOrWhiteSpace(opt.AllowedDimensionsFormula) ||
                ShippingDimensionHelper.EvaluateFormula(opt.AllowedDimensionsFormula, dimensions)
            )
        ).ToList();

        // When nothing matches, the response is empty and carries no error.
        if (!suitableOptions.Any())
        {
            return response;
        }

        // Among the suitable options, only those with the smallest MaxWeight are offered. For
        // example, caps of 5, 10 and 30 with a 3 kg cart offer only the 5 kg options. If none of
        // the suitable options has a MaxWeight, Min gives null and all of them are offered.
        var minMaxWeight = suitableOptions
            .Where(x => x.MaxWeight.HasValue)
            .Min(x => x.MaxWeight);

        // Options without a MaxWeight drop out here whenever some suitable option has a cap,
        // because null never equals the minimum. For example, with one capped 5 option and one
        // uncapped option, only the 5 option remains.
        var cheapestHighCapOptions = suitableOptions
            .Where(x => x.MaxWeight == minMaxWeight)
            .ToList();

        foreach (var opt in cheapestHighCapOptions)
        {
            // Name and description go through nop's localized-property lookup, keyed to the stored
            // PublicName and PublicDescription.
            var name = await _localizationService.GetLocalizedAsync(opt, x => x.PublicName);
            var description = await _localizationService.GetLocalizedAsync(opt, x => x.PublicDescription);

            // Rate is the option's flat Price; weight decides only whether the option is offered,
            // not the amount. The system name links the option back to this plugin, which is the
            // same name PacketaDeleteShipmentFilter checks on orders.
            var so = new ShippingOption
            {
                Name = name,
                Description = description,
                Rate = opt.Price,
                DisplayOrder = opt.DisplayOrder,
                IsPickupInStore = opt.PickupPoint,
                ShippingRateComputationMethodSystemName = PacketaDefaults.PluginSystemName
            };

            response.ShippingOptions.Add(so);
        }

        return response;
    }

    /// <summary>
    /// Returns null, so no fixed rate is offered and rates come only from GetShippingOptionsAsync.
    /// </summary>
    public Task<decimal?> GetFixedRateAsync(GetShippingOptionRequest request) =>
        Task.FromResult<decimal?>(null);

    public async Task<IShipmentTracker> GetShipmentTrackerAsync() =>
        await Task.FromResult(_shipmentTracker);

    /// <summary>
    /// Registers only the admin order shipment-details buttons zone, which matches the single case
    /// handled in GetWidgetViewComponent.
    /// </summary>
    public Task<IList<string>> GetWidgetZonesAsync() =>
        Task.FromResult<IList<string>>(new List<string> { AdminWidgetZones.OrderShipmentDetailsButtons });

    public Type? GetWidgetViewComponent(string widgetZone)
    {
        // Any other zone returns null, so no component is rendered there.
        if (widgetZone == AdminWidgetZones.OrderShipmentDetailsButtons)
            return typeof(ShipmentButtonViewComponent);

        return null;
    }

    /// <summary>
    /// Always returns an empty response, so no pickup points are supplied through this provider
    /// interface.
    /// </summary>
    public Task<GetPickupPointsResponse> GetPickupPointsAsync(IList<ShoppingCartItem> cart, Address address) =>
        Task.FromResult(new GetPickupPointsResponse());
}
