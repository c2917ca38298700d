/*
 * Serves the admin configuration page for the DPD shipping plugin. A GET shows the configuration
 * view with a model that the configuration service prepares. A POST saves the submitted model and
 * redirects back to that GET. A separate POST runs the connection test and answers with JSON. Each
 * action checks again that the current customer is an admin before calling the service. The
 * connection test reports failure as a localization resource key plus optional format arguments,
 * and the controller turns these into the message it returns.
 */
using Fendalia.Plugin.Shipping.DPD.Infrastructure;
using Fendalia.Plugin.Shipping.DPD.Presentation.Models;
using Fendalia.Plugin.Shipping.DPD.Services.Interfaces;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Services.Customers;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;

namespace Fendalia.Plugin.Shipping.DPD.Presentation.Controllers.Admin;

/// <summary>
/// These attributes limit the controller to the admin area and to authorized admins. They also
/// validate the antiforgery token on every non-GET request.
/// </summary>
[AuthorizeAdmin]
[Area(AreaNames.ADMIN)]
[AutoValidateAntiforgeryToken]
public class DPDController(
    ILocalizationService localizationService,
    INotificationService notificationService,
    IWorkContext workContext,
    ICustomerService customerService,
    IDPDConfigurationService dpdConfigurationService)
    : BasePluginController
{
    private readonly ILocalizationService _localizationService = localizationService;
    private readonly INotificationService _notificationService = notificationService;
    private readonly IWorkContext _workContext = workContext;
    private readonly ICustomerService _customerService = customerService;
    private readonly IDPDConfigurationService _dpdConfigurationService = dpdConfigurationService;

    public async Task<IActionResult> Configure()
    {
        var customer = await _workContext.GetCurrentCustomerAsync();

        if (!await _customerService.IsAdminAsync(customer))
        {
            return AccessDeniedView();
        }

        var model = await _dpdConfigurationService.PrepareConfigurationModelAsync();

        // The view is addressed by its full path under the plugin folder, so the default view
        // lookup is not used.
        return View($"~{DPDDefaults.PluginPath}/Presentation/Views/Configure.cshtml", model);
    }

    [HttpPost]
    public async Task<IActionResult> Configure(ConfigurationModel model)
    {
        var customer = await _workContext.GetCurrentCustomerAsync();

        if (!await _customerService.IsAdminAsync(customer))
        {
            return AccessDeniedView();
        }

        await _dpdConfigurationService.SaveConfigurationAsync(model);

        _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Admin.Plugins.Saved"));

        // Redirecting after the save means the GET action rebuilds the model from stored settings.
        // A browser refresh then does not resubmit the form.
        return RedirectToAction(nameof(Configure));
    }

    [HttpPost]
    public async Task<IActionResult> TestConnection()
    {
        var customer = await _workContext.GetCurrentCustomerAsync();

        if (!await _customerService.IsAdminAsync(customer))
        {
            return AccessDeniedView();
        }

        var result = await _dpdConfigurationService.TestConnectionAsync();

        if (result.Success)
        {
            // Success and failure both return the same two JSON fields, so the client reads
            // success and result either way.
            return Json(new
            {
                success = true,
                result = await _localizationService.GetResourceAsync("Plugins.Shipping.DPD.Connection.Ok"),
            });
        }

        // The service's Error value is used as a resource key, and its localized text may contain
        // placeholders such as {0}.
        var msg = await _localizationService.GetResourceAsync(result.Error);

        // Only formats when arguments are present. For example, a resource "Status {0}" with
        // ErrorParams ["401"] becomes "Status 401". Without arguments the text is returned as it
        // is.
        if (result.ErrorParams is not null && result.ErrorParams.Length > 0)
        {
            msg = string.Format(msg, result.ErrorParams);
        }

        return Json(new
        {
            success = false,
            result = msg,
        });
    }
}
