/*
 * Implements the nopCommerce shipping plugin as a shipping rate method, a widget and a pickup
 * point provider. Installing writes localization, default settings, seeded shipping options and a
 * status sync task, and uninstalling removes the settings, resources and task. At checkout,
 * GetShippingOptionsAsync loads the current store's settings and the stored options. It filters
 * them by weight, destination country and an optional dimensions formula, narrows them with a
 * selection helper, and returns them as localized shipping options. Tracking comes from an
 * injected tracker, and an admin view component renders in the order shipment buttons zone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Fendalia.Nop.Utils;
using Fendalia.Plugin.Shipping.PPL.Core.Domain;
using Fendalia.Plugin.Shipping.PPL.Infrastructure.Settings;
using Fendalia.Plugin.Shipping.PPL.Infrastructure.Tasks;
using Fendalia.Plugin.Shipping.PPL.Infrastructure.Trackers;
using Fendalia.Plugin.Shipping.PPL.Services.Helpers;
using Fendalia.Plugin.Shipping.PPL.Services.Interfaces;
using Nop.Core;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.ScheduleTasks;
using Nop.Core.Domain.Shipping;
using Nop.Data;
using Nop.Services.Cms;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Directory;
using Nop.Services.Events;
using Nop.Services.Localization;
using Nop.Services.Plugins;
using Nop.Services.ScheduleTasks;
using Nop.Services.Shipping.Pickup;
using Nop.Services.Shipping;
using Nop.Services.Shipping.Tracking;
using Nop.Web.Framework.Infrastructure;

namespace Fendalia.Plugin.Shipping.PPL.Infrastructure.PluginStartup;

/// <summary>
/// PPL plugin object
/// </summary>
public class PPLPlugin : BasePlugin, IWidgetPlugin, IShippingRateComputationMethod, IPickupPointProvider
{
    private readonly ISettingService _settingService;
    private readonly ILocalizationService _localizationService;
    private readonly ILanguageService _languageService;

    private readonly IWebHelper _webHelper;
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
        IPPLShippingOptionService pplShippingOptionService,
        IShippingService shippingService,
        ICountryService countryService,
        IRepository<PPLShippingOption> shippingOptionRepository,
        IScheduleTaskService scheduleTaskService,
        PPLShipmentTracker shipmentTracker,
        IStoreContext storeContext
    )
    {
        _settingService = settingService;
        _localizationService = localizationService;
        _languageService = languageService;

        _webHelper = webHelper;
        _pplShippingOptionService = pplShippingOptionService;
        _shippingService = shippingService;
        _countryService = countryService;
        _shippingOptionRepository = shippingOptionRepository;
        _scheduleTaskService = scheduleTaskService;
        _shipmentTracker = shipmentTracker;
        _storeContext = storeContext;
    }

    /// <summary>
    /// Gets a value indicating whether to hide this plugin on the widget list page in the admin area
    /// </summary>
    public bool HideInWidgetList => false;

    /// <summary>
    /// Install the plugin
    /// </summary>
    /// <returns>A task that represents the asynchronous operation</returns>
    public override async Task InstallAsync()
    {
        // Localization comes first, so resource keys exist before anything that reads them.
        await this.AddOrUpdateLocalizationAsync(_localizationService, _languageService);

        // Shipping starts disabled, so GetShippingOptionsAsync returns an error until an admin
        // enables it. Default dimensions fill in for items whose sizes are missing.
        var settings = new PPLSettings
        {
            ApiUrl = "https://api.dhl.com/ecs/ppl/myapi2",
            ShippingEnabled = false,
            DefaultWeight = 1,
            DefaultHeight = 0.30m,
            DefaultLength = 0.30m,
            DefaultWidth = 0.30m
        };

        await _settingService.SaveSettingAsync(settings);

        // Seeds the initial shipping option rows through the repository, so checkout has options
        // to filter once shipping is enabled.
        var seeder = new ShippingOptionSeeder(_shippingOptionRepository);
        await seeder.SeedAsync();

        // Runs every 15 * 60 = 900 seconds. The type's full name is the key UninstallAsync uses to
        // find and delete this task.
        await _scheduleTaskService.InsertTaskAsync(new ScheduleTask
        {
            Enabled = true,
            Name = "PPL - shipment status sync",
            Seconds = 15 * 60,
            Type = typeof(UpdatePPLStatusesTask).FullName
        });

        await base.InstallAsync();
    }

    /// <summary>
    /// Update the plugin
    /// </summary>
    public override async Task UpdateAsync(string currentVersion, string targetVersion)
    {
        // An update re-applies localization so that resources added in a newer build are created
        // and changed ones are overwritten.
        await this.AddOrUpdateLocalizationAsync(_localizationService, _languageService);

        await base.UpdateAsync(currentVersion, targetVersion);
    }

    /// <summary>
    /// Uninstall the plugin
    /// </summary>
    /// <returns>A task that represents the asynchronous operation</returns>
    public override async Task UninstallAsync()
    {
        // Removes every locale resource whose name starts with the plugin's prefix.
        await _settingService.DeleteSettingAsync<PPLSettings>();

        await _localizationService.DeleteLocaleResourcesAsync("Plugins.Shipping.PPL");

        // Looked up by the same type name used at install. The null check lets uninstall succeed
        // when the task was already deleted by hand.
        var task = await _scheduleTaskService.GetTaskByTypeAsync(typeof(UpdatePPLStatusesTask).FullName);
        if (task is not null)
            await _scheduleTaskService.DeleteTaskAsync(task);

        await base.UninstallAsync();
    }

    /// <summary>
    /// Gets a configuration page URL
    /// </summary>
    public override string GetConfigurationPageUrl()
    {
        return $"{_webHelper.GetStoreLocation()}Admin/PPL/Configure";
    }

    /// <summary>
    /// Gets a fixed shipping rate (if shipping rate computation method allows it and the rate can be calculated before checkout).
    /// </summary>
    /// <param name="request">Request</param>
    /// <returns>Fixed shipping rate; or null in case there's no fixed shipping rate</returns>
    public Task<decimal?> GetFixedRateAsync(GetShippingOptionRequest request)
    {
        // Always null, meaning there is no fixed rate; prices come only from the options returned
        // by GetShippingOptionsAsync.
        return Task.FromResult<decimal?>(null);
    }

    /// <summary>
    /// Gets a shipment tracker
    /// </summary>
    public async Task<IShipmentTracker> GetShipmentTrackerAsync()
    {
        return await Task.FromResult(_shipmentTracker);
    }

    /// <summary>
    /// Gets available shipping options
    /// </summary>
    /// <param name="request">A request for getting shipping options</param>
    /// <returns>Represents a response of getting shipping rate options</returns>
    public async Task<GetShippingOptionResponse> GetShippingOptionsAsync(GetShippingOptionRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);
        var response = new GetShippingOptionResponse();

        // An empty cart gives an error response, not an empty option list.
        if (request.Items == null || !request.Items.Any())
        {
            response.AddError("No shipment items");
            return response;
        }

        var store = await _storeContext.GetCurrentStoreAsync();
        // Settings are loaded for the current store, so shipping can be enabled per store.
        var settings = await _settingService.LoadSettingAsync<PPLSettings>(store.Id);
        if (!settings.ShippingEnabled)
        {
            response.AddError("PPL shipping is disabled");
            return response;
        }

        var options = await _pplShippingOptionService.GetAllAsync();

        // If any item has a product with zero or negative weight, the configured default weight is
        // added to the summed weight of the cart.
        var totalWeight = request.Items.Any(i => i.Product is not null && i.Product.Weight <= decimal.Zero)
            ? settings.DefaultWeight + await _shippingService.GetTotalWeightAsync(request)
            : await _shippingService.GetTotalWeightAsync(request);


        // A missing address or country id becomes a lookup of id 0. If no country comes back, the
        // ISO code check below rejects every option.
        var countryId = request.ShippingAddress?.CountryId;
        var countryFromRequest = await _countryService.GetCountryByIdAsync(countryId ?? 0);
        Country country = countryFromRequest;

        // Dimensions are computed once, so every option's formula is checked against the same
        // package size, with the configured defaults passed in for items without sizes.
        var dimensions = ShippingDimensionHelper.CalculatePackageDimensionsAsync(
            request.Items,
            settings.DefaultLength,
            settings.DefaultWidth,
            settings.DefaultHeight);

        // Null minimum or maximum weights leave that side open, and both bounds are inclusive.
        // Countries match on the two-letter ISO code, ignoring case. The formula is evaluated only
        // when an option has one.
        var suitableOptions = options.Where(opt =>
                opt.Enabled &&
                (!opt.MinWeight.HasValue || totalWeight >= opt.MinWeight.Value) &&
                (!opt.MaxWeight.HasValue || totalWeight <= opt.MaxWeight.Value) &&
                !string.IsNullOrWhiteSpace(country?.TwoLetterIsoCode) &&
                String.Equals(country?.TwoLetterIsoCode, opt.TargetCountryIso2,
                    StringComparison.OrdinalIgnoreCase) &&
                (string.IsNullOrWhiteSpace(opt.AllowedDimensionsFormula) ||
                 ShippingDimensionHelper.EvaluateFormula(opt.AllowedDimensionsFormula, dimensions)))
            .ToList();

        // When nothing matches, the response has no options and no error.
        if (!suitableOptions.Any())
            return response;

        // The helper receives the pickup point flag and the maximum weight as selectors, so the
        // final list depends on each option's delivery type and weight limit.
        var optionsToShow = ShippingOptionSelectionHelper.SelectTightestPerType(
            suitableOptions,
            totalWeight,
            x => x.PickupPoint,
            x => x.MaxWeight);

        foreach (var opt in optionsToShow)
        {
            var name = await _localizationService.GetLocalizedAsync(opt, x => x.PublicName);
            var descriptionString =
                await _localizationService.GetLocalizedAsync(opt, x => x.PublicDescription);

            // The rate is the option's stored price as it is. The pickup point flag maps to
            // IsPickupInStore, and the system name ties the option back to this plugin.
            var option = new ShippingOption
            {
                Name = name,
                Description = descriptionString,
                Rate = opt.Price,
                DisplayOrder = opt.DisplayOrder,
                IsPickupInStore = opt.PickupPoint,
                ShippingRateComputationMethodSystemName = PPLDefaults.PluginSystemName
            };

            response.ShippingOptions.Add(option);
        }

        return response;
    }

    /// <summary>
    /// Gets widget zones where this widget should be rendered
    /// </summary>
    /// <returns>Widget zones</returns>
    public Task<IList<string>> GetWidgetZonesAsync()
    {
        // Only one admin zone is registered, the order shipment details buttons.
        return Task.FromResult<IList<string>>(new List<string>
        {
            AdminWidgetZones.OrderShipmentDetailsButtons
        });
    }

    /// <summary>
    /// Gets a type of a view component for displaying widget
    /// </summary>
    /// <param name="widgetZone">Name of the widget zone</param>
    /// <returns>View component type</returns>
    public Type GetWidgetViewComponent(string widgetZone)
    {
        if (widgetZone == AdminWidgetZones.OrderShipmentDetailsButtons)
            return typeof(Presentation.ViewComponents.ShipmentButtonViewComponent);

        // Any other zone gets no view component.
        return null;
    }

    public Task<GetPickupPointsResponse> GetPickupPointsAsync(
        IList<ShoppingCartItem> cart,
        Address address)
    {
        // Returns a new, empty response, so this provider contributes no pickup points.
        return Task.FromResult(new GetPickupPointsResponse());
    }
}
