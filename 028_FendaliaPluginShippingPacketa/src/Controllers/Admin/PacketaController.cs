/*
 * An admin controller for the shipping plugin's settings page and a connection check. The GET
 * Configure reads the settings for the active store scope, copies them into a ConfigurationModel
 * and fills the lists the view needs: shipping options, CZ/SK countries, label formats, payment
 * methods and checkout widget modes. The POST Configure writes the posted values back, adds or
 * removes the plugin in the active widget list, clears the settings cache once, and then calls the
 * GET action to show the result. TestConnection reads the saved settings, not the form, and checks
 * the SOAP and then the REST endpoint, returning a JSON object with ok and message fields.
 */
using Fendalia.Plugin.Shipping.Packeta.Domain;
using Fendalia.Plugin.Shipping.Packeta.Helpers;
using Fendalia.Plugin.Shipping.Packeta.Models;
using Fendalia.Plugin.Shipping.Packeta.Models.Enums;
using Fendalia.Plugin.Shipping.Packeta.Services;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Core;
using Nop.Core.Domain.Cms;
using Nop.Core.Domain.Customers;
using Nop.Services.Configuration;
using Nop.Services.Customers;
using Nop.Services.Directory;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.Payments;
using Nop.Services.Security;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Fendalia.Plugin.Shipping.Packeta.Controllers.Admin
{
    /// <summary>
    /// The Area and AuthorizeAdmin attributes place these actions in the admin area.
    /// AutoValidateAntiforgeryToken makes every POST here, TestConnection included, fail unless the
    /// caller sends a valid antiforgery token.
    /// </summary>
    [Area(AreaNames.ADMIN)]
    [AuthorizeAdmin]
    [AutoValidateAntiforgeryToken]
    public class PacketaController : BasePluginController
    {
        #region Fields

        private readonly ILocalizationService _localizationService;
        private readonly INotificationService _notificationService;
        private readonly IPermissionService _permissionService;
        private readonly ISettingService _settingService;
        private readonly IStoreContext _storeContext;
        private readonly ICountryService _countryService;
        private readonly IWorkContext _workContext;
        /// <summary>
        /// _packetaShippingOptionService supplies the option grid on the settings page, and
        /// _packetaShipmentService runs the two endpoint probes in TestConnection.
        /// </summary>
        private readonly IPacketaShippingOptionService _packetaShippingOptionService;
        private readonly ICustomerService _customerService;
        private readonly IPaymentPluginManager _paymentPluginManager;
        private readonly IPacketaShipmentService _packetaShipmentService;

        #endregion

        #region Ctor

        /// <summary>
        /// Every dependency comes from the dependency injection container and is only stored here.
        /// </summary>
        public PacketaController(
            ILocalizationService localizationService,
            INotificationService notificationService,
            IPermissionService permissionService,
            ISettingService settingService,
            IStoreContext storeContext,
            ICountryService countryService,
            IWorkContext workContext,
            IPacketaShippingOptionService packetaShippingOptionService,
            ICustomerService customerService,
            IPaymentPluginManager paymentPluginManager,
            IPacketaShipmentService packetaShipmentService)
        {
            _localizationService = localizationService;
            _notificationService = notificationService;
            _permissionService = permissionService;
            _settingService = settingService;
            _storeContext = storeContext;
            _countryService = countryService;
            _workContext = workContext;
            _packetaShippingOptionService = packetaShippingOptionService;
            _customerService = customerService;
            _paymentPluginManager = paymentPluginManager;
            _packetaShipmentService = packetaShipmentService;
        }

        #endregion

        #region Methods
        
        public async Task<IActionResult> Configure()
        {
            var currentCustomer = await _workContext.GetCurrentCustomerAsync();
            // Each action repeats this admin check before it touches any settings, so a non-admin
            // gets the access-denied view instead of data.
            if (!await _customerService.IsAdminAsync(currentCustomer, true))
            {
                return AccessDeniedView();
            }

            var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
            // A store scope of 0 means settings shared by all stores. For a specific store,
            // LoadSettingAsync gives store values where they exist and falls back to the shared
            // values elsewhere.
            var settings = await _settingService.LoadSettingAsync<PacketaSettings>(storeScope);

            var model = new ConfigurationModel
            {
                ActiveStoreScopeConfiguration = storeScope,
                ShippingEnabled = settings.ShippingEnabled,
                ApiUrl = settings.ApiUrl,
                ApiKey = settings.ApiKey,
                ApiPassword = settings.ApiPassword,
                ShopIdentifier = settings.ShopIdentifier,
                DefaultWeight = settings.DefaultWeight,
                DefaultHeight = settings.DefaultHeight,
                DefaultLength = settings.DefaultLength,
                DefaultWidth = settings.DefaultWidth,
                DefaultCountryId = settings.DefaultCountryId,
                UseDimensions = settings.UseDimensions,
                DeleteOnCancel = settings.DeleteOnCancel,
                LabelFormat = settings.LabelFormat,
                CheckoutWidget = settings.CheckoutWidget,
            };

            //store override checkboxes
            if (storeScope > 0)
            {
                // Override flags are read only when a single store is being edited. Each flag is
                // true when that store has its own stored value for the setting. Only the four API
                // connection fields get flags.
                model.ApiUrl_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.ApiUrl, storeScope);
                model.ApiKey_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.ApiKey, storeScope);
                model.ApiPassword_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.ApiPassword, storeScope);
                model.ShopIdentifier_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.ShopIdentifier, storeScope);
            }

            var options = await _packetaShippingOptionService.GetAllAsync();
            // The grid is filled from every stored shipping option with no filter.
            // CountryDisplayName takes the raw ISO2 code, so a row for Slovakia shows "SK" rather
            // than a country name.
            model.ShippingOptions = options
                .Select(x => new PacketaShippingOptionModel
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
                })
                .ToList();

            // CZ + SK only
            var workingLanguageId = (await _workContext.GetWorkingLanguageAsync()).Id;
            // Passing false leaves hidden countries out, and the working language localizes the
            // names. The filter then keeps at most two entries.
            var countries = (await _countryService.GetAllCountriesAsync(workingLanguageId, false))
                .Where(c => c.TwoLetterIsoCode == "CZ" || c.TwoLetterIsoCode == "SK")
                .ToList();

            // Each item's value is the country Id as text, which matches the type of
            // DefaultCountryId. The Selected flag depends only on the ISO code, not on the saved
            // default.
            model.AvailableCountries = countries.Select(c => new SelectListItem
            {
                Text = c.Name,
                Value = c.Id.ToString(),
                Selected = c.TwoLetterIsoCode == "CZ"
            }).ToList();

            // The saved label format is passed in with the localization service to build the label
            // format drop-down.
            model.AvailableLabelFormats = await LabelFormatHelper.GetSelectListAsync(settings.LabelFormat, _localizationService);

            // Only payment plugins active for the current scope are offered, so the
            // cash-on-delivery choice can be any of these or none.
            var paymentMethods = await _paymentPluginManager.LoadActivePluginsAsync(storeId: storeScope);
            var paymentItems = new List<SelectListItem>
            {
                new SelectListItem
                {
                    // The empty value stands for "no cash-on-delivery method". This entry is
                    // preselected when the saved setting is null or empty.
                    Text = "--- none ---",
                    Value = "",
                    Selected = string.IsNullOrEmpty(settings.CashOnDeliveryPaymentMethod),
                }
            };
            // Option values are plugin system names, which is what CashOnDeliveryPaymentMethod
            // stores, and the labels are the friendly names. An entry is marked selected by an
            // exact, case-sensitive match with the saved name.
            paymentItems.AddRange(paymentMethods.Select(pm => new SelectListItem
            {
                Text = pm.PluginDescriptor.FriendlyName,
                Value = pm.PluginDescriptor.SystemName,
                Selected = settings.CashOnDeliveryPaymentMethod == pm.PluginDescriptor.SystemName,
            }));

            model.AvailablePaymentMethods = paymentItems;
            model.CashOnDeliveryPaymentMethod = settings.CashOnDeliveryPaymentMethod;

            // Option values are the enum's integer as text, for example "0" or "1" depending on
            // the CheckoutWidgetMode values. Model binding turns the posted value back into the
            // enum on save.
            model.AvailableCheckoutWidgets = new List<SelectListItem>
            {
                new SelectListItem
                {
                    Text = await _localizationService.GetResourceAsync("Plugins.Shipping.Packeta.Fields.CheckoutWidget.Text"),
                    Value = ((int)CheckoutWidgetMode.Text).ToString(),
                    Selected = settings.CheckoutWidget == CheckoutWidgetMode.Text,
                },
                new SelectListItem
                {
                    Text = await _localizationService.GetResourceAsync("Plugins.Shipping.Packeta.Fields.CheckoutWidget.TextWithIcon"),
                    Value = ((int)CheckoutWidgetMode.TextWithIcon).ToString(),
                    Selected = settings.CheckoutWidget == CheckoutWidgetMode.TextWithIcon,
                },
            };

            // The view path is built from the plugin path so that the view is found inside the
            // plugin folder and not in the admin views.
            return View($"~{PacketaDefaults.PluginPath}/Views/Configure.cshtml", model);
        }
        
        [HttpPost]
        public async Task<IActionResult> Configure(ConfigurationModel model)
        {
            var currentCustomer = await _workContext.GetCurrentCustomerAsync();
            if (!await _customerService.IsAdminAsync(currentCustomer, true))
            {
                return AccessDeniedView();
            }

            var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
            // Loading the existing settings first means any setting not copied below keeps its
            // stored value.
            var settings = await _settingService.LoadSettingAsync<PacketaSettings>(storeScope);

            settings.ShippingEnabled = model.ShippingEnabled;
            settings.ApiUrl = model.ApiUrl;
            settings.ApiKey = model.ApiKey;
            settings.ApiPassword = model.ApiPassword;
            settings.ShopIdentifier = model.ShopIdentifier;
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

            // For the four API fields, a set override flag or a scope of 0 saves the value for the
            // scope. In a store scope with the flag cleared, the store-specific value is removed
            // and the shared value applies. Passing false skips the cache reset per call, because
            // the cache is cleared once at the end.
            await _settingService.SaveSettingOverridablePerStoreAsync(
                settings, x => x.ApiUrl, model.ApiUrl_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(
                settings, x => x.ApiKey, model.ApiKey_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(
                settings, x => x.ApiPassword, model.ApiPassword_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(
                settings, x => x.ShopIdentifier, model.ShopIdentifier_OverrideForStore, storeScope, false);
            // These settings are saved for the active scope with no override flag. When a single
            // store is edited, each one gets a store-level value, even if it equals the shared
            // value.
            await _settingService.SaveSettingAsync(settings, x => x.ShippingEnabled, storeScope, false);
            await _settingService.SaveSettingAsync(settings, x => x.DefaultWeight, storeScope, false);
            await _settingService.SaveSettingAsync(settings, x => x.DefaultHeight, storeScope, false);
            await _settingService.SaveSettingAsync(settings, x => x.DefaultWidth, storeScope, false);
            await _settingService.SaveSettingAsync(settings, x => x.DefaultLength, storeScope, false);
            await _settingService.SaveSettingAsync(settings, x => x.DefaultCountryId, storeScope, false);
            await _settingService.SaveSettingAsync(settings, x => x.UseDimensions, storeScope, false);
            await _settingService.SaveSettingAsync(settings, x => x.DeleteOnCancel, storeScope, false);
            await _settingService.SaveSettingAsync(settings, x => x.LabelFormat, storeScope, false);
            await _settingService.SaveSettingAsync(settings, x => x.CashOnDeliveryPaymentMethod, storeScope, false);
            await _settingService.SaveSettingAsync(settings, x => x.CheckoutWidget, storeScope, false);

            // register/unregister pickup-points widget for checkout
            if (model.ShippingEnabled)
            {
                // The case-insensitive Contains check stops the system name from being added
                // twice. Settings are saved only when the list actually changes.
                var widgetSettings = await _settingService.LoadSettingAsync<WidgetSettings>(storeScope);
                if (!widgetSettings.ActiveWidgetSystemNames.Contains(
                        PacketaDefaults.PluginSystemName,
                        StringComparer.InvariantCultureIgnoreCase))
                {
                    widgetSettings.ActiveWidgetSystemNames.Add(PacketaDefaults.PluginSystemName);
                    await _settingService.SaveSettingAsync(widgetSettings, storeScope);
                }
            }
            else
            {
                var widgetSettings = await _settingService.LoadSettingAsync<WidgetSettings>(storeScope);
                // RemoveAll drops every case variant of the system name and returns how many it
                // removed. A count of zero means nothing changed, so nothing is saved.
                if (widgetSettings.ActiveWidgetSystemNames.RemoveAll(x =>
                        x.Equals(PacketaDefaults.PluginSystemName, StringComparison.InvariantCultureIgnoreCase)) > 0)
                {
                    await _settingService.SaveSettingAsync(widgetSettings, storeScope);
                }
            }

            // Clearing the cache here is what makes all the saves above visible, since each of
            // them was called with cache clearing off.
            await _settingService.ClearCacheAsync();

            _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Admin.Plugins.Saved"));
            // The page is rebuilt from the stored settings, not from the posted model. This way
            // the override flags and drop-downs match what was saved, and the success notice
            // appears on that page.
            return await Configure();
        }

        [HttpPost]
        public async Task<IActionResult> TestConnection()
        {
            var currentCustomer = await _workContext.GetCurrentCustomerAsync();
            if (!await _customerService.IsAdminAsync(currentCustomer, true))
            {
                return AccessDeniedView();
            }

            var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
            // The probes use the saved settings, so values typed into the form but not yet saved
            // are not tested.
            var settings = await _settingService.LoadSettingAsync<PacketaSettings>(storeScope);

            var effectiveApiUrl = string.IsNullOrWhiteSpace(settings.ApiUrl)
                ? PacketaDefaults.PacketaApiUrl
                : settings.ApiUrl.Trim();

            // This guard only fires when the setting is blank and the default endpoint is blank
            // too.
            if (string.IsNullOrWhiteSpace(effectiveApiUrl))
            {
                var msg = await _localizationService.GetResourceAsync("Plugins.Shipping.Packeta.Connection.NoUrl");
                return Json(new { ok = false, message = msg });
            }

            // The checks run in a fixed order: URL, then password, then key, then SOAP, then REST.
            // The first failure is the only message returned, so a missing password hides a
            // missing key.
            if (string.IsNullOrWhiteSpace(settings.ApiPassword))
            {
                var msg = await _localizationService.GetResourceAsync("Plugins.Shipping.Packeta.Connection.NoApiPassword");
                return Json(new { ok = false, message = msg });
            }

            if (string.IsNullOrWhiteSpace(settings.ApiKey))
            {
                var msg = await _localizationService.GetResourceAsync("Plugins.Shipping.Packeta.Connection.NoApiKey");
                return Json(new { ok = false, message = msg });
            }

            // The SOAP probe gets the URL and the API password. The REST probe below gets only the
            // API key.
            var soap = await _packetaShipmentService.TestSoapAsync(effectiveApiUrl, settings.ApiPassword);
            if (!soap.Ok)
            {
                // ErrorKey is a resource key, not message text. When arguments come back, they
                // fill the placeholders in the localized text; a resource "Status {0}" with
                // arguments {500} gives "Status 500".
                var msg = await _localizationService.GetResourceAsync(soap.ErrorKey);
                if (soap.ErrorArgs is { Length: > 0 })
                {
                    msg = string.Format(msg, soap.ErrorArgs);
                }
                return Json(new { ok = false, message = msg });
            }

            // This is reached only after the SOAP probe succeeds, so a REST failure is reported
            // only when SOAP works.
            var restResult = await _packetaShipmentService.TestRestAsync(settings.ApiKey);
            if (!restResult.Ok)
            {
                // Same formatting as the SOAP branch: the resource text is looked up by key and
                // any returned arguments are inserted into it.
                var msg = await _localizationService.GetResourceAsync(restResult.ErrorKey);
                if (restResult.ErrorArgs is { Length: > 0 })
                {
                    msg = string.Format(msg, restResult.ErrorArgs);
                }
                return Json(new { ok = false, message = msg });
            }

            // Success means every check above passed. The caller receives ok true together with
            // the localized confirmation text.
            var okMsg = await _localizationService.GetResourceAsync("Plugins.Shipping.Packeta.Connection.Ok");
            return Json(new { ok = true, message = okMsg });
        }

        #endregion
    }
}
