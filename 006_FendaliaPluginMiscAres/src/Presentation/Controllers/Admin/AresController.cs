/*
 * Admin page for the single Enabled switch, built on the nopCommerce multi-store settings pattern.
 * GET loads AresSettings for the active store scope and, for a specific store, reports whether
 * that store has its own value. POST writes the value for that scope, clears the settings cache
 * and re-renders by calling GET. Besides the area's admin filter, both actions check that the
 * current customer is an admin.
 */
using System.Threading.Tasks;
using Fendalia.Plugin.Misc.Ares.Infrastructure;
using Fendalia.Plugin.Misc.Ares.Infrastructure.Settings;
using Fendalia.Plugin.Misc.Ares.Presentation.Models;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Core.Domain.Customers;
using Nop.Services.Configuration;
using Nop.Services.Customers;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;


namespace Fendalia.Plugin.Misc.Ares.Presentation.Controllers.Admin;

[Area(AreaNames.ADMIN)]
[AutoValidateAntiforgeryToken]
[AuthorizeAdmin]
public class AresController : BasePluginController
{
    private readonly ILocalizationService _localizationService;
    private readonly INotificationService _notificationService;
    private readonly ISettingService _settingService;
    private readonly IStoreContext _storeContext;
    private readonly IWorkContext _workContext;
    private readonly ICustomerService _customerService;

    public AresController(
        ILocalizationService localizationService,
        INotificationService notificationService,
        ISettingService settingService,
        IStoreContext storeContext,
        IWorkContext workContext,
        ICustomerService customerService)
    {
        _localizationService = localizationService;
        _notificationService = notificationService;
        _settingService = settingService;
        _storeContext = storeContext;
        _workContext = workContext;
        _customerService = customerService;
    }

    public async Task<IActionResult> Configure()
    {
        Customer currentCustomer = await _workContext.GetCurrentCustomerAsync();
        if (!await _customerService.IsAdminAsync(currentCustomer))
            return AccessDeniedView();
        // 0 means all stores; a positive value is the store being edited, and LoadSettingAsync
        // falls back to the all-stores value when that store has none.
        var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();

        var settings = await _settingService.LoadSettingAsync<AresSettings>(storeScope);

        var model = new ConfigurationModel
        {
            ActiveStoreScopeConfiguration = storeScope,
            Enabled = settings.Enabled
        };

        // At scope 0 the override flag stays false, because only a specific store can override.
        if (storeScope > 0)
        {
            model.Enabled_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.Enabled, storeScope);
        }

        return View($"~{AresDefaults.PluginPath}/Presentation/Views/Configure.cshtml", model);
    }

    [HttpPost]
    public async Task<IActionResult> Configure(ConfigurationModel model)
    {
        Customer currentCustomer = await _workContext.GetCurrentCustomerAsync();
        if (!await _customerService.IsAdminAsync(currentCustomer))
            return AccessDeniedView();
        var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();

        var settings = await _settingService.LoadSettingAsync<AresSettings>(storeScope);

        settings.Enabled = model.Enabled;


        // With a store scope and the override ticked, the value is saved for that store; unticked,
        // the store entry is deleted so the all-stores value applies. At scope 0 it is saved
        // globally. The cache is cleared once on the next line.
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.Enabled, model.Enabled_OverrideForStore, storeScope, false);


        await _settingService.ClearCacheAsync();

        _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Admin.Plugins.Saved"));

        // Reloads settings from storage instead of echoing the posted model, so the page shows
        // what was actually saved.
        return await Configure();
    }


}
