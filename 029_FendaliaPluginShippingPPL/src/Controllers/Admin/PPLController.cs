/*
 * Serves the PPL shipping plugin's admin configuration page and its connection test. The GET
 * Configure action loads PPLSettings for the active store scope and maps them into a
 * ConfigurationModel. It adds the shipping options, a list of active payment methods for cash on
 * delivery and the checkout widget modes. The POST Configure action copies the posted model into
 * those settings and saves them field by field. It then adds or removes the plugin among the
 * active widgets, clears the settings cache and rebuilds the page by calling the GET action.
 * TestConnection calls the PPL API service and returns a localized result as JSON.
 */
using Fendalia.Plugin.Shipping.PPL.Domain;
using Fendalia.Plugin.Shipping.PPL.Models;
using Fendalia.Plugin.Shipping.PPL.Models.DTO;
using Fendalia.Plugin.Shipping.PPL.Models.Enums;
using Fendalia.Plugin.Shipping.PPL.Services;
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

namespace Fendalia.Plugin.Shipping.PPL.Controllers.Admin;

/// <summary>
/// Besides the admin area and AuthorizeAdmin filters, each action checks again that the current
/// customer is an administrator and returns the access denied view if not; antiforgery tokens are
/// validated on every POST.
/// </summary>
[Area(AreaNames.ADMIN)]
[AutoValidateAntiforgeryToken]
[AuthorizeAdmin]
public class PPLController : BasePluginController
{
    private readonly ILocalizationService _localizationService;
    private readonly INotificationService _notificationService;
    private readonly IPermissionService _permissionService;
    private readonly ISettingService _settingService;
    private readonly IStoreContext _storeContext;
    private readonly ICountryService _countryService;
    private readonly IWorkContext _workContext;
    private readonly IPPLShippingOptionService _shippingOptionService;
    private readonly ICustomerService _customerService;
    private readonly IPaymentPluginManager _paymentPluginManager;
    private readonly IPPLApiService _pplApiService;

    /// <summary>
    /// All services are injected and stored once; the controller keeps no other state between
    /// requests.
    /// </summary>
    public PPLController(
        ILocalizationService localizationService,
        INotificationService notificationService,
        IPermissionService permissionService,
        ISettingService settingService,
        IStoreContext storeContext,
        ICountryService countryService,
        IWorkContext workContext,
        IPPLShippingOptionService pplShippingOptionService,
        ICustomerService customerService,
        IPaymentPluginManager paymentPluginManager,
        IPPLApiService pplApiService
    )
    {
        _localizationService = localizationService;
        _notificationService = notificationService;
        _permissionService = permissionService;
        _settingService = settingService;
        _storeContext = storeContext;
        _countryService = countryService;
        _workContext = workContext;
        _shippingOptionService = pplShippingOptionService;
        _customerService = customerService;
        _paymentPluginManager = paymentPluginManager;
        _pplApiService = pplApiService;
    }


    public async Task<IActionResult> Configure()
    {
        var customer = await _workContext.GetCurrentCustomerAsync();

        if (!await _customerService.IsAdminAsync(customer))
        {
            return AccessDeniedView();
        }

        // In nopCommerce the scope is 0 when no single store is selected, which means the settings
        // are shared by all stores; a positive value is a store id.
        var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();

        var settings = await _settingService.LoadSettingAsync<PPLSettings>(storeScope);

        var model = new ConfigurationModel
        {
            ActiveStoreScopeConfiguration = storeScope,
            ShippingEnabled = settings.ShippingEnabled,
            ApiUrl = settings.ApiUrl,
            ClientID = settings.ClientID,
            ClientSecret = settings.ClientSecret,
            DefaultWeight = settings.DefaultWeight,
            DefaultHeight = settings.DefaultHeight,
            DefaultLength = settings.DefaultLength,
            DefaultWidth = settings.DefaultWidth,
            CheckoutWidget = settings.CheckoutWidget
        };

        // Override flags only matter for a specific store, so at scope 0 they are left false and
        // not queried.
        if (storeScope > 0)
        {
            model.ApiUrl_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.ApiUrl, storeScope);
            model.ClientID_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.ClientID, storeScope);
            model.ClientSecret_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.ClientSecret, storeScope);
        }

        // Populate the shipping options
        var shippingOptions = await _shippingOptionService.GetAllAsync();
        // Each stored shipping option becomes one row model, in the order GetAllAsync returns
        // them.
        model.ShippingOptions = shippingOptions.Select(x => new PPLShippingOptionModel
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

        // Payment methods for COD interlink
        var activePaymentProviders = await _paymentPluginManager.LoadActivePluginsAsync(null, storeScope);

        // The first entry has an empty value and stands for no cash-on-delivery method; it is
        // selected when the stored setting is null or empty.
        var paymentMethodsModel = new List<SelectListItem>
        {
            new SelectListItem
            {
                Text = "--- none ---",
                Value = "",
                Selected = string.IsNullOrEmpty(settings.CashOnDeliveryPaymentMethod)
            }
        };
        // String equality is ordinal and case-sensitive, so a stored system name that differs only
        // in letter case selects no provider entry, and the none entry stays unselected too.
        paymentMethodsModel.AddRange(activePaymentProviders.Select(pm => new SelectListItem
        {
            Text = pm.PluginDescriptor.FriendlyName,
            Value = pm.PluginDescriptor.SystemName,
            Selected = settings.CashOnDeliveryPaymentMethod == pm.PluginDescriptor.SystemName
        }));

        model.AvailablePaymentMethods = paymentMethodsModel;
        model.CashOnDeliveryPaymentMethod = settings.CashOnDeliveryPaymentMethod;

        // Each option's value is the enum's integer written as text, so the selected mode posts
        // back as that number.
        model.AvailableCheckoutWidgets = new List<SelectListItem>
        {
                new SelectListItem
                {
                    Text = await _localizationService.GetResourceAsync("Plugins.Shipping.PPL.Fields.CheckoutWidget.Text"),
                    Value = ((int)CheckoutWidgetMode.Text).ToString(),
                    Selected = settings.CheckoutWidget == CheckoutWidgetMode.Text
                },
            new SelectListItem
                {
                    Text = await _localizationService.GetResourceAsync("Plugins.Shipping.PPL.Fields.CheckoutWidget.TextWithIcon"),
                    Value = ((int)CheckoutWidgetMode.TextWithIcon).ToString(),
                    Selected = settings.CheckoutWidget == CheckoutWidgetMode.TextWithIcon
                }
        };

        // The view path is built by putting "~" before the plugin path, which makes it relative to
        // the application root.
        return View("~"+PPLDefaults.PluginPath + "/Views/Configure.cshtml", model);
    }

    [HttpPost]
    public async Task<IActionResult> Configure(ConfigurationModel model)
    {
        var customer = await _workContext.GetCurrentCustomerAsync();

        if (!await _customerService.IsAdminAsync(customer))
        {
            return AccessDeniedView();
        }

        var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();

        // Settings are loaded for the same scope before being overwritten, so properties that the
        // form does not post keep their stored values.
        var settings = await _settingService.LoadSettingAsync<PPLSettings>(storeScope);
        settings.ShippingEnabled = model.ShippingEnabled;
        settings.ApiUrl = model.ApiUrl;
        settings.ClientID = model.ClientID;
        settings.ClientSecret = model.ClientSecret;
        settings.DefaultWeight = model.DefaultWeight;
        settings.DefaultHeight = model.DefaultHeight;
        settings.DefaultWidth = model.DefaultWidth;
        settings.DefaultLength = model.DefaultLength;
        settings.CashOnDeliveryPaymentMethod = model.CashOnDeliveryPaymentMethod;
        settings.CheckoutWidget = model.CheckoutWidget;

        // These three fields are saved per store only when their override flag is set.
        // The other fields changed above are saved for the active store scope.
        await _settingService.SaveSettingAsync(settings, x => x.ShippingEnabled, storeScope, false);
        await _settingService.SaveSettingAsync(settings, x => x.DefaultWeight, storeScope, false);
        await _settingService.SaveSettingAsync(settings, x => x.DefaultHeight, storeScope, false);
        await _settingService.SaveSettingAsync(settings, x => x.DefaultWidth, storeScope, false);
        await _settingService.SaveSettingAsync(settings, x => x.DefaultLength, storeScope, false);
        await _settingService.SaveSettingAsync(settings, x => x.CashOnDeliveryPaymentMethod, storeScope, false);
        await _settingService.SaveSettingAsync(settings, x => x.CheckoutWidget, storeScope, false);
        // With the override flag set, or at scope 0, the value is saved for the scope; otherwise
        // nopCommerce deletes the store-specific value so the store falls back to the shared one.
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.ApiUrl, model.ApiUrl_OverrideForStore, storeScope);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.ClientSecret, model.ClientSecret_OverrideForStore, storeScope);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.ClientID, model.ClientID_OverrideForStore, storeScope);

        // toggle checkout widget
        if (model.ShippingEnabled)
        {
            // The name is compared without regard to case, and the widget settings are saved only
            // when the name was actually added.
            var widgetSettings = await _settingService.LoadSettingAsync<WidgetSettings>(storeScope);
            if (!widgetSettings.ActiveWidgetSystemNames.Contains(PPLDefaults.PluginSystemName, StringComparer.InvariantCultureIgnoreCase))
            {
                widgetSettings.ActiveWidgetSystemNames.Add(PPLDefaults.PluginSystemName);
                await _settingService.SaveSettingAsync(widgetSettings, storeScope);
            }
        }
        else
        {
            var widgetSettings = await _settingService.LoadSettingAsync<WidgetSettings>(storeScope);
            // RemoveAll drops every case variant of the plugin name and returns how many were
            // removed, so the settings are saved only if at least one entry went away.
            if (widgetSettings.ActiveWidgetSystemNames.RemoveAll(
                    x => x.Equals(PPLDefaults.PluginSystemName, StringComparison.InvariantCultureIgnoreCase)) > 0)
            {
                await _settingService.SaveSettingAsync(widgetSettings, storeScope);
            }
        }

        // This clears the cache once for every save made above with clearing turned off.
        await _settingService.ClearCacheAsync();
        _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Admin.Plugins.Saved"));

        // The page is rebuilt from freshly loaded settings rather than from the posted model, so
        // it shows exactly what was stored.
        return await Configure();
    }

    /// <summary>
    /// Returns JSON with a boolean ok and a localized message, without rendering a view.
    /// </summary>
    [HttpPost]
    public async Task<IActionResult> TestConnection()
    {
        var customer = await _workContext.GetCurrentCustomerAsync();

        if (!await _customerService.IsAdminAsync(customer))
        {
            return AccessDeniedView();
        }

        var result = await _pplApiService.TestApiAsync();

        if (result.Ok)
        {
            var ok = await _localizationService.GetResourceAsync("Plugins.Shipping.PPL.Connection.Ok");
            return Json(new { ok = true, message = ok });
        }
        else
        {
            // The error key from the API result is used as a resource name; if ErrorArgs has
            // items, they fill its placeholders, so a resource "Error {0}" with argument "401"
            // becomes "Error 401". When ErrorArgs is null the null-conditional comparison is false
            // and the text is used as it stands.
            var msg = await _localizationService.GetResourceAsync(result.ErrorKey);
            if (result.ErrorArgs?.Length > 0)
                msg = string.Format(msg, result.ErrorArgs);
            return Json(new { ok = false, message = msg });
        }
    }
}
