/*
 * Loads and saves the DPD shipping plugin's admin configuration for the active store scope, and
 * runs a connection test. PrepareConfigurationModelAsync reads DPDSettings, the shipping options,
 * active payment plugins, checkout widget modes, label formats and warehouses into a
 * ConfigurationModel with its dropdown lists. SaveConfigurationAsync writes a posted model back
 * into settings, the per-store override flags, the default warehouse and the active widget list.
 * Both methods resolve the store scope first, so reads and writes target the same scope, and no
 * state is kept between calls beyond the injected services.
 */
using Nop.Core;
using Nop.Services.Configuration;
using Nop.Services.Payments;
using System;
using System.Collections.Generic;
using System.Linq;
using Nop.Data;
using Nop.Core.Domain.Shipping;
using Microsoft.AspNetCore.Mvc.Rendering;
using Fendalia.Nop.Shipping.Services.Interfaces;
using Fendalia.Plugin.Shipping.DPD.Core.Enums;
using Fendalia.Plugin.Shipping.DPD.Infrastructure.Settings;
using Fendalia.Plugin.Shipping.DPD.Presentation.Models;
using Fendalia.Plugin.Shipping.DPD.Services.Interfaces;
using Nop.Services.Localization;
using Nop.Core.Domain.Cms;
using Fendalia.Plugin.Shipping.DPD.Api.DTO;
using Fendalia.Plugin.Shipping.DPD.Infrastructure;

namespace Fendalia.Plugin.Shipping.DPD.Services.Implementations
{
    public class DPDConfigurationService : IDPDConfigurationService
    {
        private readonly ISettingService _settingService;
        private readonly IStoreContext _storeContext;
        private readonly IDPDShippingOptionService _shippingOptionService;
        private readonly IPaymentPluginManager _paymentPluginManager;
        private readonly ILocalizationService _localizationService;
        private readonly IDPDApiService _dpdApiService;
        /// <summary>
        /// Queried directly so the configuration page can list every warehouse sorted by name, not
        /// only those that have attributes.
        /// </summary>
        private readonly IRepository<global::Nop.Core.Domain.Shipping.Warehouse> _warehouseRepository;
        private readonly IWarehouseAttributeService _warehouseAttributeService;
        public DPDConfigurationService(
            ISettingService settingService,
            IStoreContext storeContext,
            IDPDShippingOptionService shippingOptionService,
            IPaymentPluginManager paymentPluginManager,
            ILocalizationService localizationService,
            IDPDApiService dpdApiService,
            IRepository<global::Nop.Core.Domain.Shipping.Warehouse> warehouseRepository,
            IWarehouseAttributeService warehouseAttributeService)
        {
            _settingService = settingService;
            _storeContext = storeContext;
            _shippingOptionService = shippingOptionService;
            _paymentPluginManager = paymentPluginManager;
            _localizationService = localizationService;
            _dpdApiService = dpdApiService;
            _warehouseRepository = warehouseRepository;
            _warehouseAttributeService = warehouseAttributeService;

        }

        public async System.Threading.Tasks.Task<ConfigurationModel> PrepareConfigurationModelAsync()
        {
            // A scope of 0 means all stores. For a positive store id, LoadSettingAsync returns
            // values with that store's overrides applied on top of the shared ones.
            var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
            var settings = await _settingService.LoadSettingAsync<DPDSettings>(storeScope);

            var model = new ConfigurationModel
            {
                ActiveStoreScopeConfiguration = storeScope,

                ShippingEnabled = settings.ShippingEnabled,
                GeoApiURL = settings.GeoApiURL,
                ClientNumber = settings.ClientNumber,
                ApiKey = settings.ApiKey,
                AdvancedLoggingEnabled = settings.AdvancedLoggingEnabled,

                DefaultWeight = settings.DefaultWeight,
                DefaultHeight = settings.DefaultHeight,
                DefaultLength = settings.DefaultLength,
                DefaultWidth = settings.DefaultWidth,

                CheckoutWidget = settings.CheckoutWidget,
                CashOnDeliveryPaymentMethod = settings.CashOnDeliveryPaymentMethod,

                LabelFormatId = (int)settings.LabelFormat,
                LabelsPerPage = settings.LabelsPerPage,
                LabelsOffset = settings.LabelsOffset,

                SetOrderCompletedOnCarrierSubmission = settings.SetOrderCompletedOnCarrierSubmission
            };

            // Override checkboxes only mean something when one store is selected, so at scope 0
            // they keep their default of false. Only these four fields get override flags; the
            // other fields have none.
            if (storeScope > 0)
            {
                model.ShippingEnabled_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.ShippingEnabled, storeScope);
                model.GeoApiURL_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.GeoApiURL, storeScope);
                model.ApiKey_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.ApiKey, storeScope);
                model.ClientNumber_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.ClientNumber, storeScope);
            }

            // shipping opts
            var shippingOptions = await _shippingOptionService.GetAllAsync();
            // Each stored option is copied field by field into its view model, keeping the order
            // GetAllAsync returns.
            model.ShippingOptions = shippingOptions.Select(x => new DPDShippingOptionModel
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

            // payment methods
            var paymentMethods = await _paymentPluginManager.LoadActivePluginsAsync(null, storeScope);
            // The leading "none" entry has an empty value and is selected when no cash-on-delivery
            // method is stored. The cast below is valid only because the property was just
            // assigned this concrete List. Each active payment plugin then becomes an item keyed
            // by its system name, and the item matching the stored method is selected.
            model.AvailablePaymentMethods = new List<SelectListItem>
            {
                new SelectListItem { Text = "--- none ---", Value = "", Selected = string.IsNullOrEmpty(settings.CashOnDeliveryPaymentMethod) }
            };
            ((List<SelectListItem>)model.AvailablePaymentMethods).AddRange(
                paymentMethods.Select(pm => new SelectListItem
                {
                    Text = pm.PluginDescriptor.FriendlyName,
                    Value = pm.PluginDescriptor.SystemName,
                    Selected = settings.CashOnDeliveryPaymentMethod == pm.PluginDescriptor.SystemName
                }));

            // checkout widget
            model.AvailableCheckoutWidgets = new List<SelectListItem>
            {
                new SelectListItem
                {
                    // Both widget items use the enum's integer value as a string, so a posted
                    // value of "1" binds back to whichever CheckoutWidgetMode member has the value
                    // 1.
                    Text = await _localizationService.GetResourceAsync("Plugins.Shipping.DPD.Fields.CheckoutWidget.Text"),
                    Value = ((int) CheckoutWidgetMode.Text).ToString(),
                    Selected = (settings.CheckoutWidget == CheckoutWidgetMode.Text)
                },
                new SelectListItem
                {
                    Text = await _localizationService.GetResourceAsync("Plugins.Shipping.DPD.Fields.CheckoutWidget.TextWithIcon"),
                    Value = ((int) CheckoutWidgetMode.TextWithIcon).ToString(),
                    Selected = (settings.CheckoutWidget == CheckoutWidgetMode.TextWithIcon)
                }
            };

            // label formats
            model.AvailableLabelFormats = Enum.GetValues(typeof(DpdLabelFormat))
                .Cast<DpdLabelFormat>()
                .Select(x => new SelectListItem
                {
                    Value = ((int)x).ToString(),
                    Text = x.ToString(),
                    Selected = ((int)x) == model.LabelFormatId
                })
                .ToList();

            // warehouse mapping
            var warehouses = await _warehouseRepository.Table
                .OrderBy(w => w.Name)
                .ToListAsync();

            // DefaultWarehouseId stays null when no warehouse is marked default, which leaves the
            // dropdown with no selection.
            var defaultWarehouse = await _warehouseAttributeService.GetDefaultWarehouseAsync();
            model.DefaultWarehouseId = defaultWarehouse?.Id;

            // One item is added per warehouse in name order, and a null name is shown as an empty
            // string.
            foreach (var warehouse in warehouses)
            {
                var addressEntityId = await _warehouseAttributeService.GetPacketaAddressIdAsync(warehouse.Id);
                var isDefault = await _warehouseAttributeService.IsWarehouseDefaultAsync(warehouse.Id);
                model.Warehouses.Add(new DPDWarehouseAddressItemModel()
                {
                    WarehouseId = warehouse.Id,
                    WarehouseName = warehouse.Name ?? string.Empty,
                });
            }
            return model;
        }

        public async System.Threading.Tasks.Task SaveConfigurationAsync(ConfigurationModel model)
        {
            var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();

            // Main settings
            var settings = await _settingService.LoadSettingAsync<DPDSettings>(storeScope)
                        ?? new DPDSettings();

            // Every model field overwrites the loaded settings. If loading yields null, the
            // fallback instance supplies the class defaults before the overwrite.
            settings.ShippingEnabled = model.ShippingEnabled;
            settings.GeoApiURL = model.GeoApiURL;
            settings.ClientNumber = model.ClientNumber;
            settings.ApiKey = model.ApiKey;
            settings.AdvancedLoggingEnabled = model.AdvancedLoggingEnabled;

            settings.DefaultWeight = model.DefaultWeight;
            settings.CashOnDeliveryPaymentMethod = model.CashOnDeliveryPaymentMethod;
            settings.DefaultHeight = model.DefaultHeight;
            settings.DefaultWidth = model.DefaultWidth;
            settings.DefaultLength = model.DefaultLength;

            settings.CheckoutWidget = model.CheckoutWidget;

            // The posted dropdown value is cast back to the enum, the reverse of the integer
            // conversion used when building the model.
            settings.LabelFormat = (DpdLabelFormat)model.LabelFormatId;
            settings.LabelsPerPage = model.LabelsPerPage;
            settings.LabelsOffset = model.LabelsOffset;

            settings.SetOrderCompletedOnCarrierSubmission = model.SetOrderCompletedOnCarrierSubmission;

            // The check runs after the copy and before saving, so a posted LabelsPerPage of 0 or
            // −3 is stored as 1. The offset has no such check.
            if (settings.LabelsPerPage < 1)
            {
                settings.LabelsPerPage = 1;
            }

            // This first writes every property for the scope, including the four overridable ones.
            // The calls below must come after it, because for a store scope with an unticked
            // override they delete the store-specific value again. That store then falls back to
            // the all-stores value.
            await _settingService.SaveSettingAsync(settings, storeScope);

            await _settingService.SaveSettingOverridablePerStoreAsync(
                settings,
                x => x.ShippingEnabled,
                model.ShippingEnabled_OverrideForStore,
                storeScope,
                clearCache: false);
            await _settingService.SaveSettingOverridablePerStoreAsync(
                settings,
                x => x.GeoApiURL,
                model.GeoApiURL_OverrideForStore,
                storeScope,
                clearCache: false);
            await _settingService.SaveSettingOverridablePerStoreAsync(
                settings,
                x => x.ClientNumber,
                model.ClientNumber_OverrideForStore,
                storeScope,
                clearCache: false);
            // clearCache is false on each overridable save because a single ClearCacheAsync runs
            // at the end of the method, after the widget settings are saved.
            await _settingService.SaveSettingOverridablePerStoreAsync(
                settings,
                x => x.ApiKey,
                model.ApiKey_OverrideForStore,
                storeScope,
                clearCache: false);
            // A positive id marks that warehouse as the default. Null, 0 or a negative id means
            // "no default", so the current default is cleared if one exists. For example, choosing
            // the empty option clears warehouse 5 if it was the default.
            if (model.DefaultWarehouseId != null && model.DefaultWarehouseId > 0)
            {
                await _warehouseAttributeService.SetDefaultWarehouseAsync(model.DefaultWarehouseId!.Value);
            }
            else
            {
                var defaultWarehouse = await _warehouseAttributeService.GetDefaultWarehouseAsync();
                if (defaultWarehouse != null)
                {
                    await _warehouseAttributeService.ClearDefaultWarehouseAsync(defaultWarehouse.Id);
                }
            }
            // Enable/disable widget plugin
            var widgetSettings = await _settingService.LoadSettingAsync<WidgetSettings>(storeScope);
            // The plugin's widget is active exactly when shipping is enabled for this scope. The
            // name is compared case-insensitively, so "dpd" and "DPD" would not produce a
            // duplicate entry. Widget settings are saved only when the list actually changes,
            // either by an addition or by RemoveAll deleting at least one entry.
            if (model.ShippingEnabled)
            {
                if (!widgetSettings.ActiveWidgetSystemNames.Contains(DPDDefaults.PluginSystemName, StringComparer.InvariantCultureIgnoreCase))
                {
                    widgetSettings.ActiveWidgetSystemNames.Add(DPDDefaults.PluginSystemName);
                    await _settingService.SaveSettingAsync(widgetSettings, storeScope);
                }
            }
            else if (widgetSettings.ActiveWidgetSystemNames.RemoveAll(x =>
                         x.Equals(DPDDefaults.PluginSystemName, StringComparison.InvariantCultureIgnoreCase)) > 0)
            {
                await _settingService.SaveSettingAsync(widgetSettings, storeScope);
            }

            // Clear caches
            await _settingService.ClearCacheAsync();
        }

        /// <summary>
        /// The API result is passed through unchanged. Ok becomes Success, and the error key and
        /// its arguments are left for the caller to turn into a message.
        /// </summary>
        public async System.Threading.Tasks.Task<(bool Success, string Error, object[] ErrorParams)> TestConnectionAsync()
        {
            var result = await _dpdApiService.TestGeoApiAsync();
            return (result.Ok, result.ErrorKey, result.ErrorArgs);
        }
    }
}
