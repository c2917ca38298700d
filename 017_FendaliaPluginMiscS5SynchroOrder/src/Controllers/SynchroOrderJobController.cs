/*
 * Backs the admin configuration page for the OrderSyncDays setting in the nopCommerce multi-store
 * model. The GET action reads the active store scope, loads the settings for that scope, and marks
 * whether the current store overrides the shared value. The POST action reloads the settings for
 * the same scope, applies the submitted value and saves it per store. It then shows a localized
 * success notice and redisplays the form. The OrderSyncDays_OverrideForStore flag carries the
 * override choice from GET to POST.
 */
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;
using Fendalia.Plugin.Misc.S5SynchroOrder.Models;

namespace Fendalia.Plugin.Misc.S5SynchroOrder.Controllers
{
    /// <summary>
    /// Only administrators can reach this controller, it is routed in the admin area, and POSTs
    /// must carry a valid antiforgery token.
    /// </summary>
    [AuthorizeAdmin]
    [Area(AreaNames.ADMIN)]
	[AutoValidateAntiforgeryToken]
    public class SynchroOrderJobController : BasePluginController
    {
        private readonly IStoreContext _storeContext;
        private readonly ILocalizationService _localizationService;
        private readonly INotificationService _notificationService;
        private readonly ISettingService _settingService;

        public SynchroOrderJobController(
            IStoreContext storeContext,
            ILocalizationService localizationService,
            INotificationService notificationService,
            ISettingService settingService)
        {
            _storeContext = storeContext;
            _localizationService = localizationService;
            _notificationService = notificationService;
            _settingService = settingService;
        }

		#region Methods

		public async Task<IActionResult> Configure()
        {
            //whether to list data across all stores
            var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();

            //load settings for a chosen store scope
            var synchroOrderJobSettings = await _settingService.LoadSettingAsync<SynchroOrderJobSettings>(storeScope);

            //prepare model
            var model = new ConfigurationModel
            {
                OrderSyncDays = synchroOrderJobSettings.OrderSyncDays,
                ActiveStoreScopeConfiguration = storeScope
            };

            // The override flag matters only when a specific store is selected; at scope 0 it
            // keeps its default of false.
            if (storeScope > 0)
            {
                model.OrderSyncDays_OverrideForStore = await _settingService
                    .SettingExistsAsync(synchroOrderJobSettings, x => x.OrderSyncDays, storeScope);
            }

            return View($"~{SynchroOrderJobDefaults.PluginPath}Views/Configure.cshtml", model);
        }

        [HttpPost]
        public async Task<IActionResult> Configure(ConfigurationModel model)
        {
            if (!ModelState.IsValid)
            {
                // The submitted model is returned unchanged so that validation messages appear
                // next to the entered values.
                return View("~/Plugins/Fendalia.Plugin.Misc.S5SynchroOrder/Views/Configure.cshtml", model);
            }

            //load settings for a chosen store scope
            var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
            // The settings are reloaded for the same scope so that only OrderSyncDays changes and
            // other properties keep their stored values.
            var synchroOrderJobSettings = await _settingService.LoadSettingAsync<SynchroOrderJobSettings>(storeScope);

            // order sync days
            synchroOrderJobSettings.OrderSyncDays = model.OrderSyncDays;
            // For a selected store, the value is stored for that store when the override is
            // ticked; otherwise the store-specific entry is removed and the shared value applies.
            // Scope 0 writes the shared value, and the final false skips clearing the settings
            // cache.
            await _settingService.SaveSettingOverridablePerStoreAsync(synchroOrderJobSettings, x => x.OrderSyncDays, model.OrderSyncDays_OverrideForStore, storeScope, false);

            //notification
            _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Admin.Plugins.Saved"));

            // The form is redisplayed rather than redirected, so the posted model, not a fresh
            // load, is what the user sees.
            return View($"~{SynchroOrderJobDefaults.PluginPath}Views/Configure.cshtml", model);
        }
		#endregion
	}
}
