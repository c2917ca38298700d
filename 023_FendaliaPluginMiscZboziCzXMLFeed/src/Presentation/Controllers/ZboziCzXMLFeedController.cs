/*
 * Admin-only configuration page for the plugin, with antiforgery validation on posts. The GET
 * action asks the configuration service for the settings model, then passes the delivery date
 * range and shipping method search models to the view through ViewBag. The POST action saves
 * through the same service and then re-renders by calling the GET action.
 */
using Fendalia.Nop.Utils;
using Fendalia.Plugin.Misc.ZboziCzXMLFeed.Infrastructure;
using Fendalia.Plugin.Misc.ZboziCzXMLFeed.Presentation.Models;
using Fendalia.Plugin.Misc.ZboziCzXMLFeed.Services.Interfaces;
using Microsoft.AspNetCore.Mvc;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;

namespace Fendalia.Plugin.Misc.ZboziCzXMLFeed.Presentation.Controllers;

[Area(AreaNames.ADMIN)]
[AutoValidateAntiforgeryToken]
[AuthorizeAdmin]
public class ZboziCzXMLFeedController : BasePluginController
{
    private readonly IZboziCzXMLFeedConfigurationService _service;
    private readonly INotificationService _notificationService;
    private readonly ILocalizationService _localizationService;

    public ZboziCzXMLFeedController
    (   IZboziCzXMLFeedConfigurationService service,
        INotificationService notificationService,
        ILocalizationService localizationService
    )
    {
        _service = service;
        _notificationService = notificationService;
        _localizationService = localizationService;
    }

    public async Task<IActionResult> Configure()
    {
        ConfigurationModel model = await _service.PrepareConfigurationModelAsync();

        ViewBag.DatesRangesModel = await _service.PrepareDatesRangesModelAsync();
        ViewBag.ShippingModels = await _service.PrepareShippingMethodsModelAsync();

        // Builds the view path from PluginPath, giving
        // ~/Plugins/Fendalia.Plugin.Misc.ZboziCzXMLFeed/Presentation/Views/Configure.cshtml.
        return View("~" + ZboziCzXMLFeedDefaults.PluginPath + "Presentation/Views/Configure.cshtml", model);
    }

    [HttpPost]
    public async Task<IActionResult> Configure(ConfigurationModel model)
    {
        if (!ModelState.IsValid)
        {
            // On validation failure nothing is saved and the page is rebuilt from the service, so
            // the view gets a freshly prepared model rather than the posted one, while ModelState
            // keeps the errors.
            return await Configure();
        }

        await _service.SaveConfigurationAsync(model);
        _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Admin.Plugins.Saved"));

        return await Configure();
    }
}
