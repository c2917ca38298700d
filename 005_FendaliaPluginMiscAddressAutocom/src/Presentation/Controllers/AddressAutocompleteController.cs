/*
 * Serves the plugin's admin configure page. The GET action checks the manage-plugins permission
 * and renders the plugin's view with a model built by the admin service. The POST action checks
 * the same permission, saves the posted model through that service, shows a success notice and
 * then renders the page again through the GET action.
 */
using Fendalia.Plugin.Misc.AddressAutocomplete.Presentation.Models;
using Fendalia.Plugin.Misc.AddressAutocomplete.Services.Interfaces;
using Microsoft.AspNetCore.Mvc;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.Security;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;

namespace Fendalia.Plugin.Misc.AddressAutocomplete.Presentation.Controllers
{
    [AuthorizeAdmin]
    [Area(AreaNames.ADMIN)]
    [AutoValidateAntiforgeryToken]
    public class AddressAutocompleteController(
        IAddressAutocompleteAdminService adminService,
        INotificationService notificationService,
        IPermissionService permissionService,
        ILocalizationService localizationService)
        : BasePluginController
    {
        private readonly IAddressAutocompleteAdminService _adminService = adminService;
        private readonly INotificationService _notificationService = notificationService;
        private readonly ILocalizationService _localizationService = localizationService;
        private readonly IPermissionService _permissionService = permissionService;

        public async Task<IActionResult> Configure()
        {
            if (!await _permissionService.AuthorizeAsync(StandardPermission.Configuration.MANAGE_PLUGINS))
                return AccessDeniedView();

            var model = await _adminService.PrepareConfigurationModelAsync();
            return View("~/Plugins/Fendalia.Plugin.Misc.AddressAutocomplete/Presentation/Views/Configure.cshtml", model);
        }

        [HttpPost]
        public async Task<IActionResult> Configure(ConfigurationModel model)
        {
            if (!await _permissionService.AuthorizeAsync(StandardPermission.Configuration.MANAGE_PLUGINS))
                return AccessDeniedView();

            // On invalid input nothing is saved and the page is rebuilt from stored settings
            // through the GET action, so the posted values are not shown again.
            if (!ModelState.IsValid)
                return await Configure();

            await _adminService.SaveSettingsAsync(model);

            var successMessage = await _localizationService.GetResourceAsync("Admin.Plugins.Saved");
            _notificationService.SuccessNotification(successMessage, true);
            // Reusing the GET action rereads the settings just saved and repeats the permission
            // check.
            return await Configure();
        }
    }
}
