/*
 * Admin page for editing feed settings. GET checks the manage-plugins permission, has
 * XmlFeedsAdminService build the model, and renders the plugin view. POST repeats the permission
 * check and, for a valid model, saves through the same service and shows a success notice. It then
 * renders the page by calling the GET action, which reloads the settings written by the save.
 */
using Fendalia.Plugin.Misc.XMLFeeds.Services.Interfaces;
using Microsoft.AspNetCore.Mvc;
using Nop.Services.Messages;
using Nop.Services.Security;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;

namespace Fendalia.Plugin.Misc.XMLFeeds.Presentation.Controllers
{
    [AuthorizeAdmin]
    [Area("Admin")]
    [AutoValidateAntiforgeryToken]
    public class XMLFeedsController : BasePluginController
    {
        private readonly IXmlFeedsAdminService _adminService;
        private readonly INotificationService _notificationService;
        private readonly IPermissionService _permissionService;

        public XMLFeedsController(
            IXmlFeedsAdminService adminService,
            INotificationService notificationService,
            IPermissionService permissionService)
        {
            _adminService = adminService;
            _notificationService = notificationService;
            _permissionService = permissionService;
        }

        public async Task<IActionResult> Configure()
        {
            if (!await _permissionService.AuthorizeAsync(StandardPermission.Configuration.MANAGE_PLUGINS))
                return AccessDeniedView();

            var model = await _adminService.PrepareConfigurationModelAsync();
            // This absolute path must match the plugin folder named in
            // XMLFeedsDefaults.PluginPath.
            return View("~/Plugins/Fendalia.Plugin.Misc.XMLFeeds/Presentation/Views/Configure.cshtml", model);
        }

        [HttpPost]
        public async Task<IActionResult> Configure(Models.ConfigurationModel model)
        {
            if (!await _permissionService.AuthorizeAsync(StandardPermission.Configuration.MANAGE_PLUGINS))
                return AccessDeniedView();
            // Invalid input saves nothing, and the page model is rebuilt from the stored settings.
            if (!ModelState.IsValid)
                return await Configure();

            await _adminService.SaveSettingsAsync(model);
            _notificationService.SuccessNotification("Uloženo.", true);
            return await Configure();
        }
    }
}
