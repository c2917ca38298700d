/*
 * Admin configuration page for the plugin. GET asks IGeisConfigureService for a model and renders
 * the plugin's Configure view. POST saves the posted model through the same service, shows the
 * localized "saved" notice, and renders a freshly prepared model so the page reflects what was
 * stored. Both actions check that the current customer is an admin and return the access-denied
 * view otherwise.
 */
using Fendalia.Plugin.Shipping.Geis.Interfaces;
using Fendalia.Plugin.Shipping.Geis.Models;
using Microsoft.AspNetCore.Authentication;
using Nop.Services.Common;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;
using Nop.Core;
using Nop.Services.Customers;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Web.Framework.Mvc.Filters;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;


namespace Fendalia.Plugin.Shipping.Geis.Controllers.Admin;

/// <summary>
/// Beyond these attributes, each action repeats its own admin check, and antiforgery tokens are
/// validated automatically on unsafe HTTP methods.
/// </summary>
[AuthorizeAdmin(false)]
[Area(AreaNames.ADMIN)]
[AutoValidateAntiforgeryToken]
public class GeisController : BasePluginController
{
    #region Fields

    private readonly ILocalizationService _localizationService;
    private readonly INotificationService _notificationService;
    private readonly IWorkContext _workContext;
    private readonly ICustomerService _customerService;
    private readonly IGeisConfigureService _configureService;

    #endregion

    #region Constructor

    public GeisController(
        ILocalizationService localizationService,
        INotificationService notificationService,
        IWorkContext workContext,
        ICustomerService customerService,
        IGeisConfigureService configureService)
    {
        _localizationService = localizationService;
        _notificationService = notificationService;
        _workContext = workContext;
        _customerService = customerService;
        _configureService = configureService;
    }

    #endregion

    #region Methods

    public async Task<IActionResult> Configure()
    {
        var customer = await _workContext.GetCurrentCustomerAsync();
        if (!await _customerService.IsAdminAsync(customer, true))
            return AccessDeniedView();

        var model = await _configureService.PrepareConfigurationModelAsync();

        // The view path is built from GeisDefaults.PluginPath, so the view is located inside the
        // plugin folder rather than the admin theme.
        return View("~" + GeisDefaults.PluginPath + "/Views/Configure.cshtml", model);
    }

    [HttpPost]
    public async Task<IActionResult> Configure(ConfigurationModel model)
    {
        var customer = await _workContext.GetCurrentCustomerAsync();
        if (!await _customerService.IsAdminAsync(customer, true))
            return AccessDeniedView();

        // The posted model goes to the service as it is; no ModelState check happens in this
        // action.
        await _configureService.SaveConfigurationAsync(model);
        _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Admin.Plugins.Saved"));
        // The model is rebuilt from saved state rather than echoing the posted values, so anything
        // the service normalizes or drops shows up on screen.
        var updatedModel = await _configureService.PrepareConfigurationModelAsync();
        return View("~" + GeisDefaults.PluginPath + "/Views/Configure.cshtml", updatedModel);
    }

    #endregion
}
