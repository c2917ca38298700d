/*
 * Serves the plugin's admin configuration page, limited to administrators and checked for an
 * antiforgery token. The GET action builds the model through ISendGridAdminService and renders the
 * plugin's view. The POST action saves through the same service, shows a success notice and then
 * re-renders from freshly loaded settings.
 */
using System.Threading.Tasks;
using Fendalia.Plugin.Misc.SendGrid.Infrastructure;
using Fendalia.Plugin.Misc.SendGrid.Presentation.Models;
using Fendalia.Plugin.Misc.SendGrid.Services.Interfaces;
using Microsoft.AspNetCore.Mvc;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;

namespace Fendalia.Plugin.Misc.SendGrid.Presentation.Controllers;

[AuthorizeAdmin]
[Area(AreaNames.ADMIN)]
[AutoValidateAntiforgeryToken]
public class SendGridController : BasePluginController
{
    private readonly ILocalizationService _localizationService;
    private readonly INotificationService _notificationService;
    private readonly ISendGridAdminService _adminService;

    public SendGridController(ILocalizationService localizationService, INotificationService notificationService,
        ISendGridAdminService adminService)
    {
        _localizationService = localizationService;
        _notificationService = notificationService;
        _adminService = adminService;
    }

    public async Task<IActionResult> Configure()
    {
        var model = await _adminService.PrepareModelAsync();
        // The leading tilde makes the view path app-relative, and PluginPath supplies the plugin
        // folder.
        return View($"~{SendGridDefaults.PluginPath}Presentation/Views/Configure.cshtml", model);
    }

    [HttpPost]
    public async Task<IActionResult> Configure(ConfigurationModel model)
    {
        // When the input is invalid nothing is saved, and the page is rebuilt from the stored
        // settings, so the posted values are not shown back.
        if (!ModelState.IsValid)
            return await Configure();

        await _adminService.SaveAsync(model);
        // The true argument asks for the notification text to be HTML-encoded.
        _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Admin.Plugins.Saved"), true);
        return await Configure();
    }
}
