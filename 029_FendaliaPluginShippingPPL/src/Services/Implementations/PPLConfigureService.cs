/*
 * Moves the PPL shipping plugin's configuration between stored settings and the admin
 * ConfigurationModel, in both directions. PrepareConfigurationModelAsync reads the settings for
 * the active store scope and fills the model with them, with the shipping options, active payment
 * plugins, widget display choices and warehouses. SaveConfigurationAsync writes the posted model
 * back at that same scope and marks or clears the default warehouse. It also keeps the plugin's
 * entry in the active widget list in step with the ShippingEnabled flag. Both methods call
 * GetActiveStoreScopeConfigurationAsync themselves, so reads and writes always target the scope
 * currently chosen in the admin UI.
 */
using Fendalia.Nop.Shipping.Services.Interfaces;
using Fendalia.Nop.Shipping.Core.Enums;
using Fendalia.Plugin.Shipping.PPL.Core.Enums;
using Fendalia.Plugin.Shipping.PPL.Infrastructure;
using Fendalia.Plugin.Shipping.PPL.Infrastructure.Settings;
using Fendalia.Plugin.Shipping.PPL.Presentation.Models;
using Fendalia.Plugin.Shipping.PPL.Services.Interfaces;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Core;
using Nop.Core.Domain.Cms;
using Nop.Core.Domain.Shipping;
using Nop.Data;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Payments;

namespace Fendalia.Plugin.Shipping.PPL.Services.Implementations;

public class PPLConfigureService : IPPLConfigureService
{
    private readonly ISettingService _settingService;
    private readonly IStoreContext _storeContext;
    private readonly IPPLShippingOptionService _shippingOptionService;
    private readonly IPaymentPluginManager _paymentPluginManager;
    private readonly ILocalizationService _localizationService;

    /// <summary>
    /// Warehouses are read straight from the repository, while the default-warehouse mark is stored
    /// separately and handled by the warehouse attribute service.
    /// </summary>
    private readonly IRepository<Warehouse> _warehouseRepository;
    private readonly IWarehouseAttributeService _warehouseAttributeService;


    public PPLConfigureService(ISettingService settingService, IStoreContext storeContext, IPPLShippingOptionService shippingOptionService, IPaymentPluginManager paymentPluginManager, ILocalizationService localizationService, IRepository<Warehouse> warehouseRepository, IWarehouseAttributeService warehouseAttributeService)
    {
        _settingService = settingService;
        _storeContext = storeContext;
        _shippingOptionService = shippingOptionService;
        _paymentPluginManager = paymentPluginManager;
        _localizationService = localizationService;
        _warehouseRepository = warehouseRepository;
        _warehouseAttributeService = warehouseAttributeService;
    }

    public async Task<ConfigurationModel> PrepareConfigurationModelAsync()
    {
        // In nopCommerce a scope of 0 means the shared all-stores configuration, and a positive
        // value is a specific store id.
        var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();

        var settings = await _settingService.LoadSettingAsync<PPLSettings>(storeScope);

        var model = new ConfigurationModel
        {
            ActiveStoreScopeConfiguration = storeScope,
            ShippingEnabled = settings.ShippingEnabled,
            ApiUrl = settings.ApiUrl,
            ClientID = settings.ClientID,
            ClientSecret = settings.ClientSecret,
            AdvancedLoggingEnabled = settings.AdvancedLoggingEnabled,
            DefaultWeight = settings.DefaultWeight,
            DefaultHeight = settings.DefaultHeight,
            DefaultLength = settings.DefaultLength,
            DefaultWidth = settings.DefaultWidth,
            CheckoutWidget = settings.CheckoutWidget,
            SetOrderCompletedOnCarrierSubmission = settings.SetOrderCompletedOnCarrierSubmission
        };

        // Override flags only make sense for a specific store, so with the all-stores scope (0)
        // they keep their defaults. Only these four settings are tracked per store.
        if (storeScope > 0)
        {
            model.ShippingEnabled_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.ShippingEnabled, storeScope);
            model.ApiUrl_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.ApiUrl, storeScope);
            model.ClientID_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.ClientID, storeScope);
            model.ClientSecret_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.ClientSecret, storeScope);
        }

        // Every shipping option row is copied one-to-one into an editable model, with no filtering
        // by Enabled or by store.
        var allRows = await _shippingOptionService.GetAllAsync();
        model.ShippingOptions = allRows.Select(x => new PPLShippingOptionModel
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
            Price = x.Price
        }).ToList();

        // Only payment plugins that are active for the chosen store scope are offered as the
        // cash-on-delivery method.
        var paymentMethods = await _paymentPluginManager.LoadActivePluginsAsync(null, storeScope, 0);
        // The first entry has an empty value and is selected when no cash-on-delivery method is
        // configured. A null or empty setting therefore shows as "--- none ---".
        model.AvailablePaymentMethods = new List<SelectListItem>
        {
            new()
            {
                Text = "--- none ---",
                Value = "",
                Selected = string.IsNullOrEmpty(settings.CashOnDeliveryPaymentMethod)
            }
        };
        // An entry is preselected only when its system name exactly equals the stored value. The
        // comparison is case-sensitive, unlike the widget-name checks in SaveConfigurationAsync.
        model.AvailablePaymentMethods.AddRange(paymentMethods.Select(pm => new SelectListItem
        {
            Text = pm.PluginDescriptor.FriendlyName,
            Value = pm.PluginDescriptor.SystemName,
            Selected = settings.CashOnDeliveryPaymentMethod == pm.PluginDescriptor.SystemName
        }));
        model.CashOnDeliveryPaymentMethod = settings.CashOnDeliveryPaymentMethod;

        // Each option's value is the enum's integer as a string, so TextWithIcon posts back its
        // numeric value, which then binds to CheckoutWidget.
        model.AvailableCheckoutWidgets = new List<SelectListItem>
        {
            new()
            {
                Text = await _localizationService.GetResourceAsync("Plugins.Shipping.PPL.Fields.CheckoutWidget.Text"),
                Value = ((int)CheckoutWidgetMode.Text).ToString(),
                Selected = settings.CheckoutWidget == CheckoutWidgetMode.Text
            },
            new()
            {
                Text = await _localizationService.GetResourceAsync("Plugins.Shipping.PPL.Fields.CheckoutWidget.TextWithIcon"),           
                Value = ((int)CheckoutWidgetMode.TextWithIcon).ToString(),
                Selected = settings.CheckoutWidget == CheckoutWidgetMode.TextWithIcon
            },
        };
        
        // Warehouses are sorted by name for the list. A null name becomes an empty string when the
        // item is built below.
        var warehouses = await _warehouseRepository.Table.OrderBy(w => w.Name).ToListAsync();
        var defaultWarehouse = await _warehouseAttributeService.GetDefaultWarehouseAsync();
        // DefaultWarehouseId stays null when no warehouse is marked as default.
        model.DefaultWarehouseId = defaultWarehouse?.Id;

        foreach (var warehouse in warehouses)
        {
            var attrValue = await _warehouseAttributeService.GetPacketaAddressIdAsync(warehouse.Id);
            var isDefault = await _warehouseAttributeService.IsWarehouseDefaultAsync(warehouse.Id);
            model.Warehouses.Add(new PPLWarehouseAddressItemModel()
            {
                WarehouseId = warehouse.Id,
                WarehouseName = warehouse.Name ?? string.Empty
            });
        }

        return model;
    }

    /// <summary>
    /// Writes every model field into the settings at the active scope. It then applies the
    /// per-store overrides, syncs the default warehouse and the widget list, and clears the
    /// settings cache last.
    /// </summary>
    public async Task SaveConfigurationAsync(ConfigurationModel model)
    {
        var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();

        // If loading returns null, a new PPLSettings instance is filled and saved instead.
        var settings = await _settingService.LoadSettingAsync<PPLSettings>(storeScope)
                       ?? new PPLSettings();

        settings.ShippingEnabled = model.ShippingEnabled;
        settings.ApiUrl = model.ApiUrl;
        settings.ClientID = model.ClientID;
        settings.ClientSecret = model.ClientSecret;
        settings.AdvancedLoggingEnabled = model.AdvancedLoggingEnabled;
        settings.DefaultWeight = model.DefaultWeight;
        settings.DefaultHeight = model.DefaultHeight;
        settings.DefaultWidth = model.DefaultWidth;
        settings.DefaultLength = model.DefaultLength;
        settings.CashOnDeliveryPaymentMethod = model.CashOnDeliveryPaymentMethod;
        settings.CheckoutWidget = model.CheckoutWidget;
        settings.SetOrderCompletedOnCarrierSubmission = model.SetOrderCompletedOnCarrierSubmission;

        // Stores all properties at the current scope first. The four overridable settings below
        // are then re-saved or removed according to their flags.
        await _settingService.SaveSettingAsync(settings, storeScope);

        // With clearCache set to false, each call skips its own cache flush; the single
        // ClearCacheAsync at the end makes all the writes visible. For a specific store, an
        // unchecked override flag removes that store's value, so the all-stores value applies
        // again.
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.ShippingEnabled, model.ShippingEnabled_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.ApiUrl, model.ApiUrl_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.ClientSecret, model.ClientSecret_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.ClientID, model.ClientID_OverrideForStore, storeScope, false);

        // Only a positive id sets a default. Null, zero or a negative id instead clears whichever
        // warehouse is currently marked.
        if (model.DefaultWarehouseId != null && model.DefaultWarehouseId > 0)
        {
            await _warehouseAttributeService.SetDefaultWarehouseAsync(model.DefaultWarehouseId.Value);
        }
        else
        {
            // Clearing is skipped when no warehouse is marked, so with no default at all nothing
            // is written.
            var defaultWarehouse = await _warehouseAttributeService.GetDefaultWarehouseAsync();
            if (defaultWarehouse != null)
            {
                await _warehouseAttributeService.ClearDefaultWarehouseAsync(defaultWarehouse.Id);
            }
        }
        
        var widgetSettings = await _settingService.LoadSettingAsync<WidgetSettings>(storeScope);
        // A null list is replaced with an empty one, so the Contains and RemoveAll calls below
        // cannot hit a null list.
        widgetSettings.ActiveWidgetSystemNames ??= new List<string>();

        if (model.ShippingEnabled)
        {
            // The name is matched without regard to case, so an existing entry that differs only
            // in case is not added a second time.
            if (!widgetSettings.ActiveWidgetSystemNames.Contains(PPLDefaults.PluginSystemName,
                    StringComparer.InvariantCultureIgnoreCase))
            {
                widgetSettings.ActiveWidgetSystemNames.Add(PPLDefaults.PluginSystemName);
                await _settingService.SaveSettingAsync(widgetSettings, storeScope);
            }
        }
        else
        {
            // Every case-insensitive match is removed. For example, two entries that differ only
            // in case give removed = 2, followed by one save.
            var removed = widgetSettings.ActiveWidgetSystemNames.RemoveAll(x =>
                x.Equals(PPLDefaults.PluginSystemName, StringComparison.InvariantCultureIgnoreCase));

            // The widget settings are saved only when the list actually changed, both here and in
            // the enabled branch.
            if (removed > 0)
            {
                await _settingService.SaveSettingAsync(widgetSettings, storeScope);
            }
        }

        // This runs after all writes, including the widget settings, so later reads see the new
        // values rather than cached ones.
        await _settingService.ClearCacheAsync();
    }
}
