/*
 * Admin-only MVC actions to create, edit, delete and duplicate PPL shipping options. Each data
 * step is handed to the injected model service, and the controller only chooses between showing a
 * form again and redirecting to the PPL configuration page. The GET forms and any POST that fails
 * validation reload the country list into ViewBag for the view. Successful saves, deletes and
 * copies show a localized notification before redirecting.
 */
using Fendalia.Plugin.Shipping.PPL.Infrastructure;
using Fendalia.Plugin.Shipping.PPL.Presentation.Models;
using Fendalia.Plugin.Shipping.PPL.Services.Interfaces;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;
using Microsoft.AspNetCore.Mvc;

namespace Fendalia.Plugin.Shipping.PPL.Presentation.Controllers.Admin;

[AuthorizeAdmin]
[Area(AreaNames.ADMIN)]
[AutoValidateAntiforgeryToken]
public class PPLShippingOptionController : BasePluginController
{
    #region Fields

    private readonly IPPLShippingOptionModelService _adminService;
    private readonly INotificationService _notificationService;
    private readonly ILocalizationService _localizationService;

    #endregion

    #region Constructor

    public PPLShippingOptionController(
        IPPLShippingOptionModelService adminService,
        INotificationService notificationService,
        ILocalizationService localizationService)
    {
        _adminService = adminService;
        _notificationService = notificationService;
        _localizationService = localizationService;
    }

    #endregion

    #region Methods

    [HttpGet]
    public async Task<IActionResult> Create()
    {
        var model = await _adminService.PrepareCreateModelAsync();
        ViewBag.Countries = await _adminService.PrepareCountriesAsync();
        // The view path joins "~" with the plugin path built from the assembly name, so it
        // resolves from the application root.
        return View("~" + PPLDefaults.PluginPath + "/Presentation/Views/Admin/ShippingOptions/Create.cshtml", model);
    }

    [HttpPost]
    public async Task<IActionResult> Create(PPLShippingOptionModel model)
    {
        // The posted model is shown again with countries reloaded and the service's
        // EnsureLocalesAsync run on it before rendering.
        if (!ModelState.IsValid)
        {
            ViewBag.Countries = await _adminService.PrepareCountriesAsync();
            await _adminService.EnsureLocalesAsync(model);
            return View("~" + PPLDefaults.PluginPath + "/Presentation/Views/Admin/ShippingOptions/Create.cshtml", model);
        }

        await _adminService.CreateFromModelAsync(model);
        _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Admin.Plugins.Saved"));
        return RedirectToAction("Configure", "PPL");
    }

    [HttpGet]
    public async Task<IActionResult> Edit(int id)
    {
        var model = await _adminService.PrepareEditModelAsync(id);
        // An unknown id gives a null model, and the user is sent back to the configuration page
        // with no message.
        if (model is null)
            return RedirectToAction("Configure", "PPL");

        ViewBag.Countries = await _adminService.PrepareCountriesAsync();
        return View("~" + PPLDefaults.PluginPath + "/Presentation/Views/Admin/ShippingOptions/Edit.cshtml", model);
    }

    [HttpPost]
    public async Task<IActionResult> Edit(PPLShippingOptionModel model)
    {
        if (!ModelState.IsValid)
        {
            ViewBag.Countries = await _adminService.PrepareCountriesAsync();
            await _adminService.EnsureLocalesAsync(model);
            return View("~" + PPLDefaults.PluginPath + "/Presentation/Views/Admin/ShippingOptions/Edit.cshtml", model);
        }

        // A false result from the update sends the user back without the success notification.
        if (!await _adminService.UpdateFromModelAsync(model))
        {
            return RedirectToAction("Configure", "PPL");
        }

        _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Admin.Plugins.Saved"));
        return RedirectToAction("Configure", "PPL");
    }

    [HttpPost]
    public async Task<IActionResult> Delete(int id)
    {
        // The success notification follows the awaited delete without checking any result from it.
        await _adminService.DeleteByShippingOptionIdAsync(id);
        _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Admin.Plugins.Deleted"));
        return RedirectToAction("Configure", "PPL");
    }

    [HttpPost]
    public async Task<IActionResult> Duplicate(PPLShippingOptionModel model)
    {
        // Duplicate is posted from the edit form, so a validation failure shows the Edit view, not
        // Create.
        if (!ModelState.IsValid)
        {
            ViewBag.Countries = await _adminService.PrepareCountriesAsync();
            await _adminService.EnsureLocalesAsync(model);
            return View("~" + PPLDefaults.PluginPath + "/Presentation/Views/Admin/ShippingOptions/Edit.cshtml", model);
        }

        var newEntity = await _adminService.DuplicateAsync(model);
        // A null copy sends the user back to the configuration page with no notification.
        if (newEntity is null)
            return RedirectToAction("Configure", "PPL");

        _notificationService.SuccessNotification(
            await _localizationService.GetResourceAsync("Plugins.Shipping.PPL.ShippingOption.Duplicated.Success"));

        // On success the user lands on the Edit page of the new copy, found by its Id.
        return RedirectToAction(nameof(Edit), new { id = newEntity.Id });
    }

    #endregion

}
