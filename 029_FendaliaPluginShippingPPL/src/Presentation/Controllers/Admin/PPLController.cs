/*
 * Serves the admin configuration page of the PPL shipping plugin and an AJAX connection test. GET
 * Configure asks the configure service for a filled model and renders the plugin's Configure view
 * from a path built on PPLDefaults.PluginPath. POST Configure hands the bound model to the same
 * service, queues a success notification and then calls the GET action, so the page is rebuilt
 * from what the service returns after saving. TestConnection calls the API service and answers
 * with JSON holding a success flag and a localized message. Each action repeats an admin check on
 * the current customer on top of the class-level AuthorizeAdmin attribute.
 */
using System.Threading.Tasks;
using Fendalia.Plugin.Shipping.PPL.Api.DTOs;
using Fendalia.Plugin.Shipping.PPL.Infrastructure;
using Fendalia.Plugin.Shipping.PPL.Services.Interfaces;
using Fendalia.Plugin.Shipping.PPL.Presentation.Models;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Services.Customers;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace Fendalia.Plugin.Shipping.PPL.Presentation.Controllers.Admin;
/// <summary>
/// Antiforgery validation applies to the non-GET actions, so both the configure form post and the
/// connection-test request must carry the token.
/// </summary>
[AutoValidateAntiforgeryToken]
[AuthorizeAdmin]
[Area(AreaNames.ADMIN)]
public class PPLController : BasePluginController
{
    private readonly ILocalizationService _localizationService;
    private readonly INotificationService _notificationService;
    private readonly IWorkContext _workContext;
    private readonly ICustomerService _customerService;
    private readonly IPPLConfigureService _configureService;
    private readonly IPPLApiService _pplApiService;

    public PPLController(
        ILocalizationService localizationService,
        INotificationService notificationService,
        IWorkContext workContext,
        ICustomerService customerService,
        IPPLConfigureService configureService,
        IPPLApiService pplApiService)
    {
        _localizationService = localizationService;
        _notificationService = notificationService;
        _workContext = workContext;
        _customerService = customerService;
        _configureService = configureService;
        _pplApiService = pplApiService;
    }

    public async Task<IActionResult> Configure()
    {
        var customer = await _workContext.GetCurrentCustomerAsync();
        if (!await _customerService.IsAdminAsync(customer))
            return AccessDeniedView();

        var model = await _configureService.PrepareConfigurationModelAsync();
        return View("~" + PPLDefaults.PluginPath + "/Presentation/Views/Configure.cshtml", model);
    }

    [HttpPost]
    public async Task<IActionResult> Configure(ConfigurationModel model)
    {
        var customer = await _workContext.GetCurrentCustomerAsync();
        if (!await _customerService.IsAdminAsync(customer))
            return AccessDeniedView();

        await _configureService.SaveConfigurationAsync(model);
        _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Admin.Plugins.Saved"));

        // Reusing the GET action instead of re-rendering the posted model means the page shows the
        // values as the service reloads them, and the admin check runs a second time.
        return await Configure();
    }

    [HttpPost]
    public async Task<IActionResult> TestConnection()
    {
        var customer = await _workContext.GetCurrentCustomerAsync();
        if (!await _customerService.IsAdminAsync(customer))
            return AccessDeniedView();

        var result = await _pplApiService.TestApiAsync();
        if (result.Ok)
        {
            var okMessage = await _localizationService.GetResourceAsync("Plugins.Shipping.PPL.Connection.Ok");
            return Json(new { success = true, message = okMessage });
        }

        // On failure the error key is itself a resource name. When ErrorArgs has entries, the
        // localized text is used as a format string: a resource "Failed: {0}" with args ["401"]
        // becomes "Failed: 401". With no args the text is returned unformatted.
        var message = await _localizationService.GetResourceAsync(result.ErrorKey);
        if (result.ErrorArgs is { Length: > 0 })
            message = string.Format(message, result.ErrorArgs);

        return Json(new { success = false, message = message });
    }
}
