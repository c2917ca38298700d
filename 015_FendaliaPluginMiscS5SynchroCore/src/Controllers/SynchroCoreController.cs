/*
 * Serves the admin configuration page for the synchronization plugin. The GET action loads the API
 * URL setting for the active store scope into a model. The POST action validates the model, writes
 * the URL back into the same settings object and saves it for that scope. Both actions render one
 * view from the plugin's folder.
 */
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;
using Fendalia.Plugin.Misc.S5SynchroCore.Models;

namespace Fendalia.Plugin.Misc.S5SynchroCore.Controllers
{
    /// <summary>
    /// Only admin users reach these actions, which are routed in the admin area, and each unsafe
    /// request must carry a valid antiforgery token.
    /// </summary>
    [AuthorizeAdmin]
    [Area(AreaNames.ADMIN)]
    [AutoValidateAntiforgeryToken]
    public class SynchroCoreController : BasePluginController
    {
        #region Fields

        private readonly IStoreContext _storeContext;
        private readonly ILocalizationService _localizationService;
        private readonly INotificationService _notificationService;
        private readonly ISettingService _settingService;
        #endregion

        public SynchroCoreController(
            IStoreContext storeContext,
            ILocalizationService localizationService,
            INotificationService notificationService,
            ISettingService settingService)
        { 
            this._storeContext = storeContext;
            this._localizationService = localizationService;
            this._notificationService = notificationService;
            this._settingService = settingService;
        }

        public async Task<IActionResult> Configure()
        {
            //load settings for a chosen store scope
            var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
            // Only the API URL is copied from the scoped settings into the model.
            var settings = await this._settingService.LoadSettingAsync<CreateApiRequestSettings>(storeScope);

            var model = new ConfigurationModel
            {
                MS5ApiUrl = settings.MS5ApiUrl,
            };

            // The leading tilde makes the view path relative to the app root rather than to this
            // controller's view folders.
            return View("~" + CreateApiRequestDefaults.PluginPath + "Views/Configure.cshtml", model);

        }

        [HttpPost]
        public async Task<IActionResult> Configure(ConfigurationModel model)
        {
            // On invalid input nothing is loaded or saved, and the posted model goes back to the
            // view so its validation messages show.
            if (!ModelState.IsValid)
            {
                return View("~" + CreateApiRequestDefaults.PluginPath + "Views/Configure.cshtml", model);
            }

            //load settings for a chosen store scope
            var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
            // Settings are reloaded rather than built from the model, so fields other than the URL
            // keep their stored values.
            var settings = await this._settingService.LoadSettingAsync<CreateApiRequestSettings>(storeScope);
            settings.MS5ApiUrl = model.MS5ApiUrl;
            // Saved under the active store scope, so a chosen store gets its own value and a
            // scope of zero writes the shared record.
            await _settingService.SaveSettingAsync(settings, storeScope);


            _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Admin.Plugins.Saved"));
            return View("~" + CreateApiRequestDefaults.PluginPath + "Views/Configure.cshtml", model);
        }
    }
}
