/*
 * Serves the plugin's configuration page in the admin area, only to administrators and with
 * antiforgery checks on posts. The GET action has the admin service prepare a model and renders
 * the plugin's Configure view by its full path. The POST action saves valid input through the same
 * service, then calls the GET action, so the page is always rebuilt from stored data rather than
 * from the posted model.
 */
using Fendalia.Plugin.Widgets.ShippingDeadline.Infrastructure;
using Fendalia.Plugin.Widgets.ShippingDeadline.Presentation.Models;
using Fendalia.Plugin.Widgets.ShippingDeadline.Services.Interfaces;
using Microsoft.AspNetCore.Mvc;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;

namespace Fendalia.Plugin.Widgets.ShippingDeadline.Presentation.Controllers;

[AuthorizeAdmin]
[Area(AreaNames.ADMIN)]
[AutoValidateAntiforgeryToken]
public class ShippingDeadlineController : BasePluginController
{
    private readonly IShippingDeadlineAdminService _adminService;

    public ShippingDeadlineController(IShippingDeadlineAdminService adminService)
    {
        _adminService = adminService;
    }
        
    public async Task<IActionResult> Configure()
    {
        var configurationModel = await _adminService.PrepareConfigurationModelAsync();
        
        // The path expands to "~/Plugins/" plus the assembly name, then
        // "/Presentation/Views/Configure.cshtml".
        return View($"~{ShippingDeadlineDefaults.PluginPath}" + "/Presentation/Views/Configure.cshtml", configurationModel);
    }

    [HttpPost]
    public async Task<IActionResult> Configure(ConfigurationModel model)
    {
        // An invalid post saves nothing, and the page is rebuilt from stored settings, so the
        // submitted values are not shown again.
        if (!ModelState.IsValid)
            return await Configure();

        await _adminService.SaveSettingsAsync(model);
        
        return await Configure();
    }
}
