/*
 * Serves the Packeta plugin's admin configuration page. A GET renders the settings form, a POST
 * saves it and redirects back, and a separate POST checks the carrier connection and answers with
 * JSON. Every action first loads the current customer and returns the access-denied view unless
 * that customer is an admin; this check is in addition to the class-level admin attribute.
 * Loading, saving and testing are all delegated to the configuration service, so the controller
 * only picks the view, the notification and the JSON shape.
 */
using Fendalia.Plugin.Shipping.Packeta.Infrastructure;
using Fendalia.Plugin.Shipping.Packeta.Presentation.Models;
using Fendalia.Plugin.Shipping.Packeta.Services.Interfaces;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Core.Domain.Customers;
using Nop.Services.Customers;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;

namespace Fendalia.Plugin.Shipping.Packeta.Presentation.Controllers.Admin;

[AuthorizeAdmin]
[Area(AreaNames.ADMIN)]
[AutoValidateAntiforgeryToken]
public class PacketaController : BasePluginController
{
    private readonly ILocalizationService _localizationService;
    private readonly INotificationService _notificationService;
    private readonly IWorkContext _workContext;
    private readonly ICustomerService _customerService;
    private readonly IPacketaConfigurationService _packetaConfigurationService;

    public PacketaController(
        ILocalizationService localizationService,
        INotificationService notificationService,
        IWorkContext workContext,
        ICustomerService customerService,
        IPacketaConfigurationService packetaConfigurationService)
    {
        _localizationService = localizationService;
        _notificationService = notificationService;
        _workContext = workContext;
        _customerService = customerService;
        _packetaConfigurationService = packetaConfigurationService;
    }

    /// <summary>
    /// Builds the form model through the configuration service and renders the plugin's view by a
    /// "~"-rooted path under the plugin folder, not by the usual view lookup.
    /// </summary>
    public async Task<IActionResult> Configure()
    {
        var customer = await _workContext.GetCurrentCustomerAsync();
        if (!await _customerService.IsAdminAsync(customer, true))
        {
            return AccessDeniedView();
        }

        var userModel = await _packetaConfigurationService.PrepareConfigurationModelAsync();

        return View("~" + PacketaDefaults.PluginPath + "/Presentation/Views/Configure.cshtml", userModel);
    }

    [HttpPost]
    public async Task<IActionResult> Configure(ConfigurationModel model)
    {
        var customer = await _workContext.GetCurrentCustomerAsync();
        if (!await _customerService.IsAdminAsync(customer, true))
        {
            return AccessDeniedView();
        }

        // After saving, a success message is queued and the browser is redirected to the GET
        // action, so reloading the page does not post the form again.
        await _packetaConfigurationService.SaveConfigurationAsync(model);
        _notificationService.SuccessNotification(
            await _localizationService.GetResourceAsync("Admin.Plugins.Saved"),
            true);

        return RedirectToAction(nameof(this.Configure));
    }

    [HttpPost]
    public async Task<IActionResult> TestConnection()
    {
        var customer = await _workContext.GetCurrentCustomerAsync();
        if (!await _customerService.IsAdminAsync(customer, true))
        {
            return AccessDeniedView();
        }

        // The result carries Ok and, on failure, an optional resource key and optional format
        // arguments.
        var result = await _packetaConfigurationService.TestConnectionAsync();
        if (result.Ok)
        {
            var okMessage = await _localizationService.GetResourceAsync("Plugins.Shipping.Packeta.Connection.Ok");
            return Json(new { ok = true, message = okMessage });
        }

        // A failure without its own key falls back to the generic connection-exception resource.
        var errorKey = result.ErrorKey ?? "Plugins.Shipping.Packeta.Connection.Exception";
        var errorMessage = await _localizationService.GetResourceAsync(errorKey);
        // Arguments are applied only when present. A resource "Error {0}" with arguments ["401"]
        // becomes "Error 401"; with no arguments the text is returned as stored, placeholders
        // included.
        if (result.ErrorArgs is { Length: > 0 })
        {
            errorMessage = string.Format(errorMessage, result.ErrorArgs);
        }

        // Failures still return HTTP 200, so the caller must read the ok flag.
        return Json(new { ok = false, message = errorMessage });
    }
}
