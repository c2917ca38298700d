/*
 * Backs the plugin's admin configuration page: it builds a ConfigurationModel from store-scoped
 * PacketaSettings, shipping options, countries, payment plugins and warehouse attributes, writes
 * edited values back, and checks whether the API credentials work. PrepareConfigurationModelAsync
 * and SaveConfigurationAsync both resolve the active store scope first and load PacketaSettings
 * for it, so the page reads and writes the same scope. Saving also keeps the plugin's entry in
 * WidgetSettings.ActiveWidgetSystemNames in step with ShippingEnabled, and it clears the setting
 * cache once at the end. TestConnectionAsync validates the stored values locally, then runs the
 * SOAP check before the REST check and stops at the first failure.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Core;
using Nop.Core.Domain.Cms;
using Nop.Data;
using Fendalia.Plugin.Shipping.Packeta.Core.Domain;
using Fendalia.Plugin.Shipping.Packeta.Core.Enums;
using Fendalia.Plugin.Shipping.Packeta.Infrastructure;
using Fendalia.Plugin.Shipping.Packeta.Infrastructure.Settings;
using Fendalia.Plugin.Shipping.Packeta.Presentation.Models;
using Fendalia.Plugin.Shipping.Packeta.Services.Helpers;
using Fendalia.Plugin.Shipping.Packeta.Services.Interfaces;
using Nop.Services.Configuration;
using Nop.Services.Directory;
using Nop.Services.Localization;
using Nop.Services.Payments;

using Fendalia.Nop.Shipping.Services.Interfaces;



namespace Fendalia.Plugin.Shipping.Packeta.Services.Implementations;

public class PacketaConfigurationService : IPacketaConfigurationService
{
    private readonly ISettingService _settingService;
    private readonly IStoreContext _storeContext;
    private readonly ICountryService _countryService;
    private readonly IWorkContext _workContext;
    private readonly IPacketaShippingOptionService _packetaShippingOptionService;
    private readonly IPaymentPluginManager _paymentPluginManager;
    private readonly ILocalizationService _localizationService;
    private readonly IPacketaShipmentAdminService _packetaShipmentAdminService;
    /// <summary>
    /// Used only to list warehouses by name; the Packeta address id and the default flag for each
    /// warehouse are read and written through _warehouseAttributeService.
    /// </summary>
    private readonly IRepository<global::Nop.Core.Domain.Shipping.Warehouse> _warehouseRepository;
    private readonly IWarehouseAttributeService _warehouseAttributeService;

    public PacketaConfigurationService(
        ISettingService settingService,
        IStoreContext storeContext,
        ICountryService countryService,
        IWorkContext workContext,
        IPacketaShippingOptionService packetaShippingOptionService,
        IPaymentPluginManager paymentPluginManager,
        ILocalizationService localizationService,
        IPacketaShipmentAdminService packetaShipmentAdminService,
        IRepository<global::Nop.Core.Domain.Shipping.Warehouse> warehouseRepository,
        IWarehouseAttributeService warehouseAttributeService)
    {
        _settingService = settingService;
        _storeContext = storeContext;
        _countryService = countryService;
        _workContext = workContext;
        _packetaShippingOptionService = packetaShippingOptionService;
        _paymentPluginManager = paymentPluginManager;
        _localizationService = localizationService;
        _packetaShipmentAdminService = packetaShipmentAdminService;
        _warehouseRepository = warehouseRepository;
        _warehouseAttributeService = warehouseAttributeService;
    }

    public async Task<ConfigurationModel> PrepareConfigurationModelAsync()
    {
        // A scope of 0 loads the shared settings, and a positive value is a store id whose
        // store-level values are loaded instead.
        var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
        var settings = await _settingService.LoadSettingAsync<PacketaSettings>(storeScope);

        var model = new ConfigurationModel
        {
            ActiveStoreScopeConfiguration = storeScope,
            ShippingEnabled = settings.ShippingEnabled,
            ApiUrl = settings.ApiUrl,
            ApiKey = settings.ApiKey,
            ApiPassword = settings.ApiPassword,
            ShopIdentifier = settings.ShopIdentifier,
            AdvancedLoggingEnabled = settings.AdvancedLoggingEnabled,
            DefaultWeight = settings.DefaultWeight,
            DefaultHeight = settings.DefaultHeight,
            DefaultLength = settings.DefaultLength,
            DefaultWidth = settings.DefaultWidth,
            DefaultCountryId = settings.DefaultCountryId,
            UseDimensions = settings.UseDimensions,
            DeleteOnCancel = settings.DeleteOnCancel,
            LabelFormat = settings.LabelFormat,
            CheckoutWidget = settings.CheckoutWidget,
            CashOnDeliveryPaymentMethod = settings.CashOnDeliveryPaymentMethod,
            SetOrderCompletedOnCarrierSubmission = settings.SetOrderCompletedOnCarrierSubmission
        };

        // Override flags are computed only when a specific store is selected, and only for these
        // five settings; every other field shows the loaded value with no per-store flag.
        if (storeScope > 0)
        {
            model.ShippingEnabled_OverrideForStore =
                await _settingService.SettingExistsAsync(settings, x => x.ShippingEnabled, storeScope);
            model.ApiUrl_OverrideForStore =
                await _settingService.SettingExistsAsync(settings, x => x.ApiUrl, storeScope);
            model.ApiKey_OverrideForStore =
                await _settingService.SettingExistsAsync(settings, x => x.ApiKey, storeScope);
            model.ApiPassword_OverrideForStore =
                await _settingService.SettingExistsAsync(settings, x => x.ApiPassword, storeScope);
            model.ShopIdentifier_OverrideForStore =
                await _settingService.SettingExistsAsync(settings, x => x.ShopIdentifier, storeScope);
        }

        var options = await _packetaShippingOptionService.GetAllAsync();
        // CountryDisplayName is filled with the raw two-letter code, for example "CZ", and not
        // with a country name.
        model.ShippingOptions = options.Select(x => new PacketaShippingOptionModel
        {
            Id = x.Id,
            InternalName = x.InternalName,
            DisplayOrder = x.DisplayOrder,
            Enabled = x.Enabled,
            MinWeight = x.MinWeight,
            MaxWeight = x.MaxWeight,
            MinOrderTotal = x.MinOrderTotal,
            MaxOrderTotal = x.MaxOrderTotal,
            AllowedDimensionsFormula = x.AllowedDimensionsFormula,
            TargetCountryIso2 = x.TargetCountryIso2,
            Price = x.Price,
            CountryDisplayName = x.TargetCountryIso2
        }).ToList();

        var workingLanguageId = (await _workContext.GetWorkingLanguageAsync()).Id;
        // Only countries with code CZ or SK are kept, with names in the working language; if
        // neither exists, the list is empty.
        var countries = (await _countryService.GetAllCountriesAsync(workingLanguageId))
            .Where(c => c.TwoLetterIsoCode == "CZ" || c.TwoLetterIsoCode == "SK").ToList();
        // Selected always marks CZ, whatever DefaultCountryId holds.
        model.AvailableCountries = countries.Select(c => new SelectListItem
            {
                Text = c.Name,
                Value = c.Id.ToString(),
                Selected = c.TwoLetterIsoCode == "CZ"
            })
            .ToList();

        model.AvailableLabelFormats =
            await LabelFormatHelper.GetSelectListAsync(settings.LabelFormat, _localizationService);

        // Passes no customer and the current scope, so the list holds the active payment plugins
        // for that scope.
        var paymentMethods =
            await _paymentPluginManager.LoadActivePluginsAsync(null, storeScope);
        var paymentOptions = new List<SelectListItem>
        {
            new()
            {
                // The first entry has an empty value and is selected when no cash-on-delivery
                // method is saved, so the dropdown is never empty even with no active payment
                // plugins.
                Text = "--- none ---",
                Value = "",
                Selected = string.IsNullOrEmpty(settings.CashOnDeliveryPaymentMethod)
            }
        };
        // An entry is selected when its SystemName equals the saved method exactly, so this
        // comparison is case-sensitive.
        paymentOptions.AddRange(paymentMethods.Select(pm => new SelectListItem
        {
            Text = pm.PluginDescriptor.FriendlyName,
            Value = pm.PluginDescriptor.SystemName,
            Selected = settings.CashOnDeliveryPaymentMethod == pm.PluginDescriptor.SystemName
        }));

        model.AvailablePaymentMethods = paymentOptions;
        // Option values are the enum's integer values as strings, for example "0" or "1", so the
        // posted value binds back to CheckoutWidgetMode.
        model.AvailableCheckoutWidgets = new List<SelectListItem>
        {
            new()
            {
                Text = await _localizationService.GetResourceAsync(
                    "Plugins.Shipping.Packeta.Fields.CheckoutWidget.Text"),
                Value = ((int)CheckoutWidgetMode.Text).ToString(),
                Selected = settings.CheckoutWidget == CheckoutWidgetMode.Text
            },
            new()
            {
                Text = await _localizationService.GetResourceAsync(
                    "Plugins.Shipping.Packeta.Fields.CheckoutWidget.TextWithIcon"),
                Value = ((int)CheckoutWidgetMode.TextWithIcon).ToString(),
                Selected = settings.CheckoutWidget == CheckoutWidgetMode.TextWithIcon
            }
        };

        // Load warehouses and populate with attributes
        var warehouses = await _warehouseRepository.Table.OrderBy(w => w.Name).ToListAsync();
        var defaultWarehouse = await _warehouseAttributeService.GetDefaultWarehouseAsync();
        // Stays null when no warehouse is marked as default.
        model.DefaultWarehouseId = defaultWarehouse?.Id;
        
        foreach (var warehouse in warehouses)
        {
            var packetaAddressId = await _warehouseAttributeService.GetPacketaAddressIdAsync(warehouse.Id);
            var isDefault = await _warehouseAttributeService.IsWarehouseDefaultAsync(warehouse.Id);
            
            // Each warehouse row carries its current Packeta address id; a null warehouse name is
            // shown as an empty string.
            model.Warehouses.Add(new PacketaWarehouseAddressItemModel
            {
                WarehouseId = warehouse.Id,
                WarehouseName = warehouse.Name ?? string.Empty,
                PacketaAddressId = packetaAddressId
            });
        }

        return model;
    }

    public async Task SaveConfigurationAsync(ConfigurationModel model)
    {
        var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
        // Falls back to fresh default settings if loading returns null.
        var settings = await _settingService.LoadSettingAsync<PacketaSettings>(storeScope)
                       ?? new PacketaSettings();

        settings.ShippingEnabled = model.ShippingEnabled;
        settings.ApiUrl = model.ApiUrl;
        settings.ApiKey = model.ApiKey;
        settings.ApiPassword = model.ApiPassword;
        settings.ShopIdentifier = model.ShopIdentifier;
        settings.AdvancedLoggingEnabled = model.AdvancedLoggingEnabled;
        settings.DefaultWeight = model.DefaultWeight;
        settings.DefaultHeight = model.DefaultHeight;
        settings.DefaultWidth = model.DefaultWidth;
        settings.DefaultLength = model.DefaultLength;
        settings.DefaultCountryId = model.DefaultCountryId;
        settings.UseDimensions = model.UseDimensions;
        settings.DeleteOnCancel = model.DeleteOnCancel;
        settings.LabelFormat = model.LabelFormat;
        settings.CashOnDeliveryPaymentMethod = model.CashOnDeliveryPaymentMethod;
        settings.CheckoutWidget = model.CheckoutWidget;
        settings.SetOrderCompletedOnCarrierSubmission = model.SetOrderCompletedOnCarrierSubmission;

        // Writes every property for the scope first; the overridable calls below then decide, per
        // field, whether a store-specific value stays.
        await _settingService.SaveSettingAsync(settings, storeScope);

        // In nopCommerce, when the scope is a store and the override box is unchecked, this
        // removes the store-level value so the shared one applies again. The last argument false
        // skips clearing the cache on each call; the cache is cleared once at the end.
        await _settingService.SaveSettingOverridablePerStoreAsync(
            settings, x => x.ShippingEnabled, model.ShippingEnabled_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(
            settings, x => x.ApiUrl, model.ApiUrl_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(
            settings, x => x.ApiKey, model.ApiKey_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(
            settings, x => x.ApiPassword, model.ApiPassword_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(
            settings, x => x.ShopIdentifier, model.ShopIdentifier_OverrideForStore, storeScope, false);

        // Save Packeta address IDs as warehouse attributes
        if (model.Warehouses != null && model.Warehouses.Count > 0)
        {
            // Every posted row overwrites that warehouse's address id, including rows whose id is
            // empty.
            foreach (var warehouse in model.Warehouses)
            {
                await _warehouseAttributeService.SetPacketaAddressIdAsync(warehouse.WarehouseId, warehouse.PacketaAddressId);
            }
        }

        // Null or a non-positive id means "no default"; for example 0 takes the else branch and
        // removes the current default, if there is one.
        if (model.DefaultWarehouseId.HasValue && model.DefaultWarehouseId.Value > 0)
        {
            await _warehouseAttributeService.SetDefaultWarehouseAsync(model.DefaultWarehouseId.Value);
        }
        else
        {
            // No default selected: clear any existing default
            var defaultWarehouse = await _warehouseAttributeService.GetDefaultWarehouseAsync();
            if (defaultWarehouse != null)
                await _warehouseAttributeService.ClearDefaultWarehouseAsync(defaultWarehouse.Id);
        }

        // Widget settings are loaded for the same scope, so enabling shipping in one store
        // activates the widget only in that scope.
        var widgetSettings = await _settingService.LoadSettingAsync<WidgetSettings>(storeScope);
        // Ensures the list exists before Contains, Add or RemoveAll run on it.
        widgetSettings.ActiveWidgetSystemNames ??= new List<string>();
        if (model.ShippingEnabled)
        {
            // The case-insensitive check keeps a differently cased entry from being added a second
            // time; settings are saved only when the list actually changes.
            if (!widgetSettings.ActiveWidgetSystemNames.Contains(PacketaDefaults.PluginSystemName,
                    StringComparer.InvariantCultureIgnoreCase))
            {
                widgetSettings.ActiveWidgetSystemNames.Add(PacketaDefaults.PluginSystemName);
                await _settingService.SaveSettingAsync(widgetSettings, storeScope);
            }
        }
        else
        {
            // Removes every entry matching the plugin name in any casing, and saves only if at
            // least one was removed.
            var removed = widgetSettings.ActiveWidgetSystemNames.RemoveAll(x =>
                x.Equals(PacketaDefaults.PluginSystemName, StringComparison.InvariantCultureIgnoreCase));
            if (removed > 0)
                await _settingService.SaveSettingAsync(widgetSettings, storeScope);
        }

        // Needed because the overridable saves above passed false for cache clearing, so cached
        // values could otherwise stay stale.
        await _settingService.ClearCacheAsync();
    }

    public async Task<TestConnectionResult> TestConnectionAsync()
    {
        // Used when no API URL is stored for the scope.
        var defaultApiUrl = PacketaDefaults.PacketaApiUrl;

        var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
        var packetaSettings = await _settingService.LoadSettingAsync<PacketaSettings>(storeScope);

        var apiUrl = string.IsNullOrWhiteSpace(packetaSettings.ApiUrl)
            ? defaultApiUrl
            : packetaSettings.ApiUrl.Trim();

        // Still checked because the default itself could be blank; each failure carries a
        // localization resource key, not a message text.
        if (string.IsNullOrWhiteSpace(apiUrl))
            return TestConnectionResult.Fail("Plugins.Shipping.Packeta.Connection.NoUrl");

        // The checks run in a fixed order (URL, then password, then key), so only the first
        // missing value is reported.
        if (string.IsNullOrWhiteSpace(packetaSettings.ApiPassword))
            return TestConnectionResult.Fail("Plugins.Shipping.Packeta.Connection.NoApiPassword");

        if (string.IsNullOrWhiteSpace(packetaSettings.ApiKey))
            return TestConnectionResult.Fail("Plugins.Shipping.Packeta.Connection.NoApiKey");

        // The SOAP check uses the URL and the API password, and its failing result is returned
        // unchanged, so the REST check runs only after SOAP succeeds.
        var testSoap = await _packetaShipmentAdminService.TestSoapAsync(apiUrl, packetaSettings.ApiPassword);
        if (!testSoap.Ok)
            return testSoap;

        // The REST check uses only the API key.
        var testRest = await _packetaShipmentAdminService.TestRestAsync(packetaSettings.ApiKey);
        if (!testRest.Ok)
            return testRest;

        return TestConnectionResult.Success();
    }
}
