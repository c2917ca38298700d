/*
 * Serves the admin settings page for the export feed plugin. The GET action loads
 * GeneralExportSettings for the active store scope into a ConfigurationModel. The POST action
 * writes the edited address and enable flag back, clears the settings cache, shows a saved notice
 * and re-renders through the GET action. Both actions first require the manage-plugins permission.
 */
using System.Threading.Tasks;
using Fendalia.Plugin.Misc.GeneralExport.Models;
using Fendalia.Plugin.Misc.GeneralExport.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Core;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.Security;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;

namespace Fendalia.Plugin.Misc.GeneralExport.Controllers
{
    [AuthorizeAdmin]
    [Area(AreaNames.ADMIN)]
    [AutoValidateAntiforgeryToken]
    public class GeneralExportController : BasePluginController
    {
        #region Fields

        private readonly ILocalizationService _localizationService;
        private readonly INotificationService _notificationService;
        private readonly IPermissionService _permissionService;
        private readonly ISettingService _settingService;
        private readonly IStoreContext _storeContext;

        #endregion

        #region Ctor

        public GeneralExportController(ILocalizationService localizationService,
            INotificationService notificationService,
            IPermissionService permissionService,
            ISettingService settingService,
            IStoreContext storeContext)
        {
            _localizationService = localizationService;
            _notificationService = notificationService;
            _permissionService = permissionService;
            _settingService = settingService;
            _storeContext = storeContext;
        }

        #endregion

        [HttpGet]
        public async Task<IActionResult> Configure()
        {
            // Without the manage-plugins permission the access-denied view is returned and no
            // settings are read.
            if (!await _permissionService.AuthorizeAsync(StandardPermission.Configuration.MANAGE_PLUGINS))
                return AccessDeniedView();

            var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
            var pluginSettings = await _settingService.LoadSettingAsync<GeneralExportSettings>(storeScope);
            
            var model = new ConfigurationModel
            {
                FeedAddress = pluginSettings.FeedAddress,
                EnableFeed = pluginSettings.EnableFeed,
                ActiveStoreScopeConfiguration = storeScope
            };
            
            // Override flags are read only for a specific store (scope above 0); in the all-stores
            // scope they stay false, since there is nothing to override.
            if (storeScope > 0)
            {
                // The flag is true when a value for this setting is stored for this exact store
                // rather than inherited.
                model.FeedAddress_OverrideForStore = await _settingService.SettingExistsAsync(pluginSettings, x => x.FeedAddress, storeScope);
                model.EnableFeed_OverrideForStore = await _settingService.SettingExistsAsync(pluginSettings, x => x.EnableFeed, storeScope);
            }

            // The view is addressed by full path under the plugin folder, so it does not depend on
            // the area's view lookup.
            return View("~" + GeneralExportDefaults.PluginPath + "Views/Configure.cshtml", model);
        }

        [HttpPost]
        public async Task<IActionResult> Configure(ConfigurationModel model)
        {
            if (!await _permissionService.AuthorizeAsync(StandardPermission.Configuration.MANAGE_PLUGINS))
                return AccessDeniedView();

            // On invalid input nothing is saved, and the page is rebuilt from the stored settings
            // by the GET action.
            if (!ModelState.IsValid)
                return await Configure();

            var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
            var pluginSettings = await _settingService.LoadSettingAsync<GeneralExportSettings>(storeScope);

            pluginSettings.FeedAddress = model.FeedAddress;
            pluginSettings.EnableFeed = model.EnableFeed;

            // Each field is saved for the chosen store only when its override box is ticked or the
            // scope is all stores; otherwise the store-specific value is removed. The final false
            // defers the cache clear to one call after both writes.
            await _settingService.SaveSettingOverridablePerStoreAsync(pluginSettings, x => x.FeedAddress, model.FeedAddress_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(pluginSettings, x => x.EnableFeed, model.EnableFeed_OverrideForStore, storeScope, false);

            await _settingService.ClearCacheAsync();
            _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Admin.Plugins.Saved"));
            
            // Re-rendering through the GET action shows the values as stored, with the success
            // notice attached.
            return await Configure();
        }
    }
}
