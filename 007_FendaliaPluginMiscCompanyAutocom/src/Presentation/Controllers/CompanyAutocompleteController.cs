/*
 * Serves the plugin's admin configuration page. The GET action asks the admin service for a model
 * built from the settings of the active store scope and renders the plugin's Configure view. The
 * POST action saves the posted model through the same service, shows a localized success notice,
 * and then re-renders by calling the GET action, so the page shows values freshly loaded from
 * storage.
 */
using Fendalia.Plugin.Misc.CompanyAutocomplete.Presentation.Models;
using Fendalia.Plugin.Misc.CompanyAutocomplete.Services.Interfaces;
using Microsoft.AspNetCore.Mvc;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.Security;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;

namespace Fendalia.Plugin.Misc.CompanyAutocomplete.Presentation.Controllers
{
    /// <summary>
    /// Unsafe requests need an antiforgery token, routing runs in the admin area, and every action
    /// requires admin authorization.
    /// </summary>
    [AutoValidateAntiforgeryToken]
    [Area(AreaNames.ADMIN)]
    [AuthorizeAdmin]
    public class CompanyAutocompleteController : BasePluginController
    {
        private readonly ICompanyAutocompleteAdminService _adminService;
        private readonly INotificationService _notificationService;
        private readonly ILocalizationService _localizationService;

        public CompanyAutocompleteController(ICompanyAutocompleteAdminService adminService, INotificationService notificationService, IPermissionService permissionService, ILocalizationService localizationService)
        {
            _adminService = adminService;
            _notificationService = notificationService;
            _localizationService = localizationService;
        }

        public async Task<IActionResult> Configure()
        {
            var model = await _adminService.PrepareConfigurationModelAsync();
            // The view is given by full path because it lives in the plugin folder, not in the
            // default view locations.
            return View("~/Plugins/Fendalia.Plugin.Misc.CompanyAutocomplete/Presentation/Views/Configure.cshtml", model);
        }

        [HttpPost]
        public async Task<IActionResult> Configure(ConfigurationModel model)
        {
            // On invalid input nothing is saved, the posted values are discarded and the stored
            // settings are shown again.
            if (!ModelState.IsValid)
                return await Configure();

            await _adminService.SaveSettingsAsync(model);

            var notify = await _localizationService.GetResourceAsync("Admin.Plugins.Saved");
            _notificationService.SuccessNotification(notify);

            // Reloading reflects what storage now holds, including the override flags recomputed
            // for the store.
            return await Configure();
        }
    }
}
