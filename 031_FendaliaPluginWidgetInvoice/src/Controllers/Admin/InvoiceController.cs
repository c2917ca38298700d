/*
 * Serves the plugin's admin configuration page. The GET action builds the form model through the
 * configure service. The POST action saves the submitted model, shows a success notification, and
 * then rebuilds the page through the GET action. Both actions check again that the current
 * customer is an administrator, on top of the admin attributes. Because of
 * AutoValidateAntiforgeryToken, the POST must also carry a valid antiforgery token.
 */
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Core.Domain.Customers;
using Nop.Services.Customers;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;
using Fendalia.Plugin.Widget.Invoice.Interfaces;
using Fendalia.Plugin.Widget.Invoice.Models;
using Fendalia.Plugin.Widget.Invoice.Services.Interfaces;

namespace Fendalia.Plugin.Widget.Invoice.Controllers.Admin;

[AuthorizeAdmin(false)]
[Area(Nop.Web.Framework.AreaNames.ADMIN)]
[AutoValidateAntiforgeryToken]
public class InvoiceController : BasePluginController
{
    private readonly ILocalizationService _localizationService;
    private readonly INotificationService _notificationService;
    private readonly ICustomerService _customerService;
    private readonly IWorkContext _workContext;
    private readonly IInvoiceConfigureService _configureService;

    public InvoiceController(
        ILocalizationService localizationService,
        INotificationService notificationService,
        ICustomerService customerService,
        IWorkContext workContext,
        IInvoiceConfigureService configureService)
    {
        _localizationService = localizationService;
        _notificationService = notificationService;
        _customerService = customerService;
        _workContext = workContext;
        _configureService = configureService;
    }

    public async Task<IActionResult> Configure()
    {
        var customer = await _workContext.GetCurrentCustomerAsync();
        // This explicit check turns a non-admin request into the standard access-denied view
        // instead of running the configure service.
        if (!await _customerService.IsAdminAsync(customer))
        {
            return AccessDeniedView();
        }

        var model = await _configureService.PrepareConfigurationModelAsync();
        return View("~" + InvoiceDefaults.PluginPath + "/Views/Configure.cshtml", model);
    }

    [HttpPost]
    public async Task<IActionResult> Configure(ConfigurationModel model)
    {
        var customer = await _workContext.GetCurrentCustomerAsync();
        if (!await _customerService.IsAdminAsync(customer))
        {
            return AccessDeniedView();
        }

        // Saving happens before the notification is queued, so if saving throws, no success
        // message is shown.
        await _configureService.SaveConfigurationAsync(model);
        _notificationService.SuccessNotification(
            await _localizationService.GetResourceAsync("Admin.Plugins.Saved"));

        // Calling the GET action re-reads the saved settings, so the form shows what was stored
        // and not the raw posted values. It also repeats the admin check.
        return await Configure();
    }
}
