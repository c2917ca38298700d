/*
 * Runs the admin configuration page and the connection test for the DPD shipping plugin. The GET
 * action loads `DPDSettings` for the active store scope into a `ConfigurationModel`, along with
 * per-store override flags, every DPD shipping option, a cash-on-delivery payment method list and
 * a checkout widget list. The POST action copies the form back into the settings and saves them,
 * adds the plugin to the active widget list or removes it according to `ShippingEnabled`, clears
 * the setting cache once, and then rebuilds the page by calling the GET action. `TestConnection`
 * asks the API service to probe the geo API and returns JSON with a localized message. Each action
 * first checks that the current customer is an admin.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Fendalia.Plugin.Shipping.DPD.Infrastructure;
using Fendalia.Plugin.Shipping.DPD.Models;
using Fendalia.Plugin.Shipping.DPD.Models.Enums;
using Fendalia.Plugin.Shipping.DPD.Services;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Core;
using Nop.Core.Domain.Cms;
using Nop.Services.Configuration;
using Nop.Services.Customers;
using Nop.Services.Directory;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.Payments;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;
using System.Linq.Expressions;
using System.Text.Json;
using Fendalia.Plugin.Shipping.DPD.Models.DTO;
using Nop.Services.Shipping;

namespace Fendalia.Plugin.Shipping.DPD.Controllers.Admin
{
    /// <summary>
    /// Antiforgery validation is applied automatically to the unsafe HTTP methods, so the POST
    /// actions need a token while the GET page does not.
    /// </summary>
    [AuthorizeAdmin]
    [Area(AreaNames.ADMIN)]
    [AutoValidateAntiforgeryToken]
    public class DPDController : BasePluginController
    {
        private readonly IDPDApiService _dpdApiService;
        private readonly ILocalizationService _localizationService;
        private readonly INotificationService _notificationService;
        private readonly ISettingService _settingService;
        private readonly IStoreContext _storeContext;
        private readonly IWorkContext _workContext;
        private readonly IDPDShippingOptionService _shippingOptionService;
        private readonly ICustomerService _customerService;
        private readonly IPaymentPluginManager _paymentPluginManager;

        public DPDController(ILocalizationService localizationService,
            INotificationService notificationService,
            ISettingService settingService,
            IStoreContext storeContext,
            IWorkContext workContext,
            IDPDShippingOptionService dpdShippingOptionService,
            ICustomerService customerService,
            IPaymentPluginManager paymentPluginManager,
            IDPDApiService dpdApiService)
        {
            _localizationService = localizationService;
            _notificationService = notificationService;
            _settingService = settingService;
            _storeContext = storeContext;
            _workContext = workContext;
            _shippingOptionService = dpdShippingOptionService;
            _customerService = customerService;
            _paymentPluginManager = paymentPluginManager;
            _dpdApiService = dpdApiService;
        }

        public async Task<IActionResult> Configure()
        {
            var customer = await _workContext.GetCurrentCustomerAsync();
            // Non-admins get the access-denied view before any settings are read, on top of the
            // attribute-level authorization.
            if (!await _customerService.IsAdminAsync(customer))
                return AccessDeniedView();

            // In nopCommerce a scope of 0 means "all stores", so settings load as the shared
            // defaults, and a positive value loads them for one store.
            var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
            var settings = await _settingService.LoadSettingAsync<DPDSettings>(storeScope);
            var model = new ConfigurationModel
            {
                ActiveStoreScopeConfiguration = storeScope,
                ShippingEnabled = settings.ShippingEnabled,
                GeoApiURL = settings.GeoApiURL,
                ClientNumber = settings.ClientNumber,
                ApiKey = settings.ApiKey,
                DefaultWeight = settings.DefaultWeight,
                DefaultHeight = settings.DefaultHeight,
                DefaultLength = settings.DefaultLength,
                DefaultWidth = settings.DefaultWidth,
                CheckoutWidget = settings.CheckoutWidget
            };
            // Override flags only apply when a specific store is selected; with scope 0 they keep
            // their default of false.
            if (storeScope > 0)
            {
                model.GeoApiURL_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.GeoApiURL, storeScope);
                model.ApiKey_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.ApiKey, storeScope);
                model.ClientNumber_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.ClientNumber, storeScope);
            }
            // The options are mapped without filtering, so disabled options are listed too.
            var dpdOptions = await _shippingOptionService.GetAllAsync();
            model.ShippingOptions = dpdOptions.Select(x => new DPDShippingOptionModel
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
            }).ToList();

            // load payment methods
            var paymentMethods = await _paymentPluginManager.LoadActivePluginsAsync(null, storeScope);
            // The leading "none" entry has an empty value and is preselected when no
            // cash-on-delivery method is stored.
            var paymentMethodItems = new List<SelectListItem>
            {
                new() { Text = "--- none ---", Value = "", Selected = string.IsNullOrEmpty(settings.CashOnDeliveryPaymentMethod) }
            };
            // `Selected` uses an exact, case-sensitive comparison of system names.
            paymentMethodItems.AddRange(paymentMethods.Select(pm => new SelectListItem
            {
                Text = pm.PluginDescriptor.FriendlyName,
                Value = pm.PluginDescriptor.SystemName,
                Selected = settings.CashOnDeliveryPaymentMethod == pm.PluginDescriptor.SystemName
            }));
            model.AvailablePaymentMethods = paymentMethodItems;
            model.CashOnDeliveryPaymentMethod = settings.CashOnDeliveryPaymentMethod;

            // Each value is the enum's integer written as a string, so the posted selection can
            // bind back to `CheckoutWidget`.
            model.AvailableCheckoutWidgets = new List<SelectListItem>
            {
                new()
                {
                    Text = await _localizationService.GetResourceAsync("Plugins.Shipping.DPD.Fields.CheckoutWidget.Text"),
                    Value = ((int)CheckoutWidgetMode.Text).ToString(),
                    Selected = settings.CheckoutWidget == CheckoutWidgetMode.Text
                },
                new()
                {
                    Text = await _localizationService.GetResourceAsync("Plugins.Shipping.DPD.Fields.CheckoutWidget.TextWithIcon"),
                    Value = ((int)CheckoutWidgetMode.TextWithIcon).ToString(),
                    Selected = settings.CheckoutWidget == CheckoutWidgetMode.TextWithIcon
                },
            };

            // The leading "~" makes the view path relative to the application root.
            return View("~" + DPDDefaults.PluginPath + "/Views/Configure.cshtml", model);
        }

        [HttpPost]
        public async Task<IActionResult> Configure(ConfigurationModel model)
        {
            var customer = await _workContext.GetCurrentCustomerAsync();
            if (!await _customerService.IsAdminAsync(customer))
                return AccessDeniedView();

            var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
            var settings = await _settingService.LoadSettingAsync<DPDSettings>(storeScope);

            // Every field is copied into the loaded settings whatever the scope; the save calls
            // below decide where each value is stored.
            settings.ShippingEnabled = model.ShippingEnabled;
            settings.GeoApiURL = model.GeoApiURL;
            settings.ClientNumber = model.ClientNumber;
            settings.ApiKey = model.ApiKey;
            settings.DefaultWeight = model.DefaultWeight;
            settings.CashOnDeliveryPaymentMethod = model.CashOnDeliveryPaymentMethod;
            settings.DefaultHeight = model.DefaultHeight;
            settings.DefaultWidth = model.DefaultWidth;
            settings.DefaultLength = model.DefaultLength;
            settings.CheckoutWidget = model.CheckoutWidget;

            // For the three overridable fields, the value is stored for the scope when the
            // override box is ticked or the scope is 0; otherwise the store-specific value is
            // removed, so the store falls back to the shared one. `clearCache` is false here
            // because the cache is cleared once at the end.
            await _settingService.SaveSettingOverridablePerStoreAsync(
                settings, x => x.GeoApiURL, model.GeoApiURL_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(
                settings, x => x.ClientNumber, model.ClientNumber_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(
                settings, x => x.ApiKey, model.ApiKey_OverrideForStore, storeScope, false);
            // These fields have no override flag and are always saved for the current scope, so
            // with a store selected they become store-specific values.
            await _settingService.SaveSettingAsync(settings, x => x.ShippingEnabled, storeScope, false);
            await _settingService.SaveSettingAsync(settings, x => x.DefaultWeight, storeScope, false);
            await _settingService.SaveSettingAsync(settings, x => x.DefaultHeight, storeScope, false);
            await _settingService.SaveSettingAsync(settings, x => x.DefaultWidth, storeScope, false);
            await _settingService.SaveSettingAsync(settings, x => x.DefaultLength, storeScope, false);
            await _settingService.SaveSettingAsync(settings, x => x.CashOnDeliveryPaymentMethod, storeScope, false);
            await _settingService.SaveSettingAsync(settings, x => x.CheckoutWidget, storeScope, false);

            // Membership in the active widget list follows `ShippingEnabled`. The case-insensitive
            // check keeps the system name from being added twice.
            if (model.ShippingEnabled)
            {
                var widgetSettings = await _settingService.LoadSettingAsync<WidgetSettings>(storeScope);
                if (!widgetSettings.ActiveWidgetSystemNames.Contains(DPDDefaults.PluginSystemName, StringComparer.InvariantCultureIgnoreCase))
                {
                    widgetSettings.ActiveWidgetSystemNames.Add(DPDDefaults.PluginSystemName);
                    await _settingService.SaveSettingAsync(widgetSettings, storeScope);
                }
            }
            else
            {
                var widgetSettings = await _settingService.LoadSettingAsync<WidgetSettings>(storeScope);
                // `RemoveAll` returns how many entries it removed, so widget settings are only
                // written back when something actually changed.
                if (widgetSettings.ActiveWidgetSystemNames.RemoveAll(x => x.Equals(DPDDefaults.PluginSystemName, StringComparison.InvariantCultureIgnoreCase)) > 0)
                {
                    await _settingService.SaveSettingAsync(widgetSettings, storeScope);
                }
            }

            // This is needed because every save above passed `clearCache: false`; without it,
            // cached settings could still serve the old values.
            await _settingService.ClearCacheAsync();
            _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Admin.Plugins.Saved"));

            // Calling the GET action rebuilds the whole model from the settings just saved,
            // dropdowns included, and returns the view rather than redirecting.
            return await Configure();
        }

        [HttpPost]
        public async Task<IActionResult> TestConnection()
        {
            var customer = await _workContext.GetCurrentCustomerAsync();
            if (!await _customerService.IsAdminAsync(customer))
                return AccessDeniedView();

            // `result` carries either `Ok` or a resource key with optional format arguments.
            TestConnectionResult result = await _dpdApiService.TestGeoApiAsync();

            if (result.Ok)
            {
                var notePart = await _localizationService.GetResourceAsync("Plugins.Shipping.DPD.Connection.Ok");
                return Json(new { success = true, message = notePart});
            }

            // The error key is itself a resource name. When arguments exist they are formatted in,
            // so a resource "Status {0}" with args ["401"] becomes "Status 401". When `ErrorArgs`
            // is null, `?.Length > 0` is false and the text is left unformatted.
            var errorNote = await _localizationService.GetResourceAsync(result.ErrorKey);
            if (result.ErrorArgs?.Length > 0)
                errorNote = string.Format(errorNote, result.ErrorArgs);

            return Json(new { success = false, message = errorNote});
        }
    }
}
