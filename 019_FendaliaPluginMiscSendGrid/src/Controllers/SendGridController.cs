/*
 * Serves the admin configuration page for this plugin: the GET action asks the admin service for a
 * model and renders the plugin's own view, and the POST action saves through the same service and
 * then re-renders the page instead of redirecting. Only administrators in the admin area can reach
 * it, and antiforgery tokens are checked on posted forms.
 */
using System.Threading.Tasks;
using Fendalia.Plugin.Misc.SendGrid.Models;
using Fendalia.Plugin.Misc.SendGrid.Services;
using Microsoft.AspNetCore.Mvc;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;

namespace Fendalia.Plugin.Misc.SendGrid.Controllers;

[AuthorizeAdmin]
[Area(AreaNames.ADMIN)]
[AutoValidateAntiforgeryToken]
public class SendGridController : BasePluginController
{
    private readonly ILocalizationService _localizationService;
    private readonly INotificationService _notificationService;
    private readonly ISendGridAdminService _adminService;

    public SendGridController(
        ILocalizationService localizationService,
        INotificationService notificationService,
        ISendGridAdminService adminService
    )
    {
        _localizationService = localizationService;
        _notificationService = notificationService;
        _adminService = adminService;
    }

    public async Task<IActionResult> Configure()
    {
        var model = await _adminService.PrepareModelAsync();
        return View("~" + SendGridDefaults.PluginPath + "Views/Configure.cshtml", model);
    }

    [HttpPost]
    public async Task<IActionResult> Configure(ConfigurationModel model)
    {
        // An invalid post shows the page rebuilt from stored settings, so the values the user
        // entered are not shown back.
        if (!ModelState.IsValid)
            return await Configure();
        
        await _adminService.SaveAsync(model);
        
        _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Admin.Plugins.Saved"));
        
        
        return await Configure();
    }
}
