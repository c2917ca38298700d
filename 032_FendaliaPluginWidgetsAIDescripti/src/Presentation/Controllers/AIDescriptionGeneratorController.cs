/*
 * Serves the admin configuration page and two endpoints that generate product descriptions. GET
 * Configure builds its model through the admin service and renders the plugin's view by full path.
 * POST Configure saves through the same service and then calls the GET action to redisplay. The
 * generation actions pass a product id and prompt straight to ApiCallerService and wrap its result
 * in a 200 OK.
 */
using System.Threading.Tasks;
using Fendalia.Plugin.Widgets.AIDescriptionGenerator.Infrastructure;
using Fendalia.Plugin.Widgets.AIDescriptionGenerator.Presentation.Models;
using Fendalia.Plugin.Widgets.AIDescriptionGenerator.Services.Implementations;
using Fendalia.Plugin.Widgets.AIDescriptionGenerator.Services.Interfaces;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;
namespace Fendalia.Plugin.Widgets.AIDescriptionGenerator.Presentation.Controllers;

/// <summary>
/// Every POST here needs a valid antiforgery token, so callers of the generation actions must send
/// one.
/// </summary>
[Area(AreaNames.ADMIN)]
[AuthorizeAdmin(false)]
[AutoValidateAntiforgeryToken]
public class AIDescriptionGeneratorController(IAIDescriptionGeneratorAdminService adminService,
    INotificationService notificationService,
    ILocalizationService localizationService,
    ApiCallerService apiCallerService) : BasePluginController
{

    private readonly IAIDescriptionGeneratorAdminService _adminService = adminService;
    private readonly INotificationService _notificationService = notificationService;
    private readonly ILocalizationService _localizationService = localizationService;
    private readonly ApiCallerService _apiCallerService = apiCallerService;

    public async Task<IActionResult> Configure()
    {
        var model = await _adminService.PrepareConfigurationModelAsync();

        // With PluginPath this becomes
        // ~/Plugins/Fendalia.Plugin.Widgets.AIDescriptionGenerator/Presentation/Views/Configure.cshtml.
        return View($"~{AIDescriptionGeneratorDefaults.PluginPath}Presentation/Views/Configure.cshtml", model);
    }

    [HttpPost]
    public async Task<IActionResult> Configure(ConfigurationModel model)
    {
        // Invalid input re-renders from a freshly prepared model, so the posted values are not
        // shown back.
        if (!ModelState.IsValid)
            return await Configure();

        await _adminService.SaveConfigurationAsync(model);

        _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Admin.Plugins.Saved"));

        // Calling the GET action reloads the model, so the page shows the values as they were just
        // saved.
        return await Configure();
    }

    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> GenerateDescriptionUsingOpenAI(int productId, string prompt)
    {
        // Whatever the service returns is sent back unchanged as the response body.
        var result = await _apiCallerService.GenerateDescriptionUsingOpenAIAsync(productId, prompt);
        return Ok(result);
    }

    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> GenerateDescriptionUsingAzure(int productId, string prompt)
    {
        var result = await _apiCallerService.GenerateDescriptionUsingAzureAsync(productId, prompt);
        return Ok(result);
    }
}
