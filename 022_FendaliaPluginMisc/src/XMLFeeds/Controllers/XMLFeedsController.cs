/*
 * Admin configuration page for the plugin, open only to users with the plugin-management
 * permission. XmlFeedsAdminService builds the form model and saves the settings. The POST action
 * renders its result through the GET action, so the page shown after a post is rebuilt from the
 * stored settings.
 */
using Fendalia.Plugin.Misc.XMLFeeds.Models;
using Fendalia.Plugin.Misc.XMLFeeds.Services;
using Microsoft.AspNetCore.Mvc;
using Nop.Services.Messages;
using Nop.Services.Security;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;

namespace Fendalia.Plugin.Misc.XMLFeeds.Controllers;

[AuthorizeAdmin]
[Area(AreaNames.ADMIN)]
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
        return View("~/Plugins/Fendalia.Plugin.Misc.XMLFeeds/Views/Configure.cshtml", model);
    }

    [HttpPost]
    public async Task<IActionResult> Configure(ConfigurationModel model)
    {
        if (!await _permissionService.AuthorizeAsync(StandardPermission.Configuration.MANAGE_PLUGINS))
            return AccessDeniedView();
        // On validation failure nothing is saved and the posted values are not echoed back; the
        // form is rebuilt from the stored settings.
        if (!ModelState.IsValid)
            return await Configure();

        await _adminService.SaveSettingsAsync(model);
        _notificationService.SuccessNotification("Uloženo.");
        // Going back through the GET action recomputes the full feed URL from the address that was
        // just saved.
        return await Configure();
    }
}
