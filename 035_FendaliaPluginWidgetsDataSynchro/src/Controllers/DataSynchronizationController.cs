/*
 * Serves the plugin's admin configuration page. The GET action reads DataSynchronizationSettings
 * for the active store scope into a ConfigurationModel. The POST action copies the edited fields
 * back onto freshly loaded settings and saves them. Both actions render the same Razor view from
 * the plugin path, so a failed validation and a successful save both return the form with the
 * posted values.
 */
using Fendalia.Plugin.Widgets.DataSynchronization.Shared.Infrastructure.Settings;
using Fendalia.Plugin.Widgets.DataSynchronization.Models;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;

namespace Fendalia.Plugin.Widgets.DataSynchronization.Controllers
{
    /// <summary>
    /// Only admin users reach these actions, and every POST must carry a valid antiforgery token.
    /// </summary>
    [AuthorizeAdmin(ignore: false)]
    [Area(AreaNames.ADMIN)]
    [AutoValidateAntiforgeryToken]
    public class DataSynchronizationController : BasePluginController
    {
        private readonly IStoreContext _storeContext;
        private readonly ILocalizationService _localizationService;
        private readonly INotificationService _notificationService;
        private readonly ISettingService _settingService;

        public DataSynchronizationController(IStoreContext storeContext,
            ILocalizationService localizationService,
            INotificationService notificationService,
            ISettingService settingService)
        {
            _storeContext = storeContext;
            _localizationService = localizationService;
            _notificationService = notificationService;
            _settingService = settingService;
        }

        public async Task<IActionResult> Configure()
        {
            // The scope id picks which store's setting values are loaded, and it is copied into
            // the model as ActiveStoreScopeConfiguration.
            var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();

            var settings = await _settingService.LoadSettingAsync<DataSynchronizationSettings>(storeScope);
            var model = new ConfigurationModel
            {
                MS5ApiUrl = settings.MS5ApiUrl,
                OrderSyncDays = settings.OrderSyncDays,
                LowestPricePriority = settings.LowestPricePriority,
                ActiveStoreScopeConfiguration = storeScope,
            };
            return View($"~{DataSynchronizationDefaults.PluginPath}Views/Configure.cshtml", model);
        }

        [HttpPost]
        public async Task<IActionResult> Configure(ConfigurationModel model)
        {
            // On invalid input nothing is saved, and the posted model is rendered back so the form
            // shows its errors.
            if (!ModelState.IsValid)
            {
                return View($"~{DataSynchronizationDefaults.PluginPath}Views/Configure.cshtml", model);
            }

            var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
            // The settings are reloaded rather than built from the model, so any setting property
            // not on the form keeps its stored value; only the three fields below are overwritten.
            var settings = await _settingService.LoadSettingAsync<DataSynchronizationSettings>(storeScope);
            settings.MS5ApiUrl = model.MS5ApiUrl;
            settings.OrderSyncDays = model.OrderSyncDays;
            settings.LowestPricePriority = model.LowestPricePriority;
            await _settingService.SaveSettingAsync(settings);

            // The success notification is queued before the view is returned, so it appears on the
            // re-rendered form.
            _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Admin.Plugins.Saved"));
            return View($"~{DataSynchronizationDefaults.PluginPath}Views/Configure.cshtml", model);
        }
    }
}
