/*
 * Serves the admin configuration page for the single Enabled setting. Both actions first reject
 * non-admin customers and resolve the active store scope before loading HomePageFavoritesSettings
 * for that scope. The GET action builds a ConfigurationModel from the loaded settings. The POST
 * action writes the posted value back, clears the settings cache, queues a success notification
 * and then reuses the GET action to render the page.
 */
using Fendalia.Plugin.Widgets.HomePageFavorites.Infrastructure.Settings;
using Fendalia.Plugin.Widgets.HomePageFavorites.Presentation.Models;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Services.Configuration;
using Nop.Services.Customers;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;
using System.Threading.Tasks;
using static Fendalia.Plugin.Widgets.HomePageFavorites.Infrastructure.HomePageFavoritesDefaults;

namespace Fendalia.Plugin.Widgets.HomePageFavorites.Presentation.Controllers;

[Area(AreaNames.ADMIN)]
[AuthorizeAdmin]
[AutoValidateAntiforgeryToken]
public class HomePageFavoritesController : BasePluginController
{
    #region Fields

    private readonly ILocalizationService _localizationService;
    private readonly INotificationService _notificationService;
    private readonly ISettingService _settingService;
    private readonly IStoreContext _storeContext;
    private readonly IWorkContext _workContext;
    private readonly ICustomerService _customerService;

    #endregion

    #region Ctor

    public HomePageFavoritesController(ILocalizationService localizationService,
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

    #endregion

    #region Methods

    public async Task<IActionResult> Configure()
    {
        var customer = await _workContext.GetCurrentCustomerAsync();

        // Repeats the admin check inside the action, on top of the AuthorizeAdmin attribute on the
        // class.
        if (!await _customerService.IsAdminAsync(customer))
            return AccessDeniedView();

        //load settings for a chosen store scope
        var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
        var favoritesSettings = await _settingService.LoadSettingAsync<HomePageFavoritesSettings>(storeScope);
        var model = new ConfigurationModel
        {
            ActiveStoreScopeConfiguration = storeScope,
            Enabled = favoritesSettings.Enabled,
        };
        // With scope 0 the override flag stays false, so the page only reports a store-specific
        // value when one store is selected.
        if (storeScope > 0)
        {
            model.Enabled_OverrideForStore = await _settingService.SettingExistsAsync(favoritesSettings, x => x.Enabled, storeScope);
        }
        // Resolves to "~/Plugins/<assembly name>/Presentation/Views/Admin/Configure.cshtml", so
        // the view must sit at that path inside the plugin folder.
        return View("~" + PluginPath + "/Presentation/Views/Admin/Configure.cshtml", model);
    }

    [HttpPost]
    public async Task<IActionResult> Configure(ConfigurationModel model)
    {
        var customer = await _workContext.GetCurrentCustomerAsync();

        if (!await _customerService.IsAdminAsync(customer))
            return AccessDeniedView();

        //load settings for a chosen store scope
        var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
        var favoritesSettings = await _settingService.LoadSettingAsync<HomePageFavoritesSettings>(storeScope);
        //save settings
        favoritesSettings.Enabled = model.Enabled;
        // The posted override flag decides whether Enabled is stored for the selected store or
        // handled as the shared value. The final false skips clearing the cache here, because the
        // next line clears it once.
        await _settingService.SaveSettingOverridablePerStoreAsync(favoritesSettings, x => x.Enabled, model.Enabled_OverrideForStore, storeScope, false);
        await _settingService.ClearCacheAsync();


        _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Admin.Plugins.Saved"), true);


        // Calls the GET action directly instead of redirecting, so the admin check runs again and
        // the page shows the values just saved.
        return await Configure();

    }


    #endregion
}
