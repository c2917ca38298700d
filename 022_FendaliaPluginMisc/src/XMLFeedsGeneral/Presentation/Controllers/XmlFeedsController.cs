/*
 * Admin pages for managing feed records. Configure lists the feeds, and Create and Edit show
 * forms. On POST, a form that fails validation is shown again. Otherwise the controller saves
 * through IXmlFeedsAdminService, shows a success notification and redirects back to the list.
 * Building the models and saving the records happen in the admin service. The controller only
 * passes data between that service and the views.
 */
using Microsoft.AspNetCore.Mvc;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;
using Fendalia.Plugin.Misc.XMLFeedsGeneral.Presentation.Models;
using Fendalia.Plugin.Misc.XMLFeedsGeneral.Services.Interfaces;
using Fendalia.Plugin.Misc.XMLFeedsGeneral.Infrastructure;

namespace Fendalia.Plugin.Misc.XMLFeedsGeneral.Presentation.Controllers;

/// <summary>
/// The admin check stays on because false is passed, the routes are in the Admin area, and
/// antiforgery tokens are checked on POST requests.
/// </summary>
[AuthorizeAdmin(false)]
[Area("Admin")]
[AutoValidateAntiforgeryToken]
public class XMLFeedsGeneralController : BasePluginController
{
    #region Fields

    private readonly IXmlFeedsAdminService _adminService;
    private readonly INotificationService _notificationService;
    private readonly ILocalizationService _localizationService;

    #endregion

    #region Ctor

    public XMLFeedsGeneralController(
        IXmlFeedsAdminService adminService,
        INotificationService notificationService,
        ILocalizationService localizationService)
    {
        _adminService = adminService;
        _notificationService = notificationService;
        _localizationService = localizationService;
    }

    #endregion

    #region Methods

    public async Task<IActionResult> Configure()
    {
        var model = await _adminService.PrepareFeedListModelAsync();
        return View(XMLFeedsDefaults.ConfigureView, model);
    }

    public async Task<IActionResult> Create()
    {
        var model = await _adminService.PrepareCreateModelAsync();
        return View(XMLFeedsDefaults.CreateView, model);
    }

    [HttpPost]
    public async Task<IActionResult> Create(XmlFeedListItemModel model)
    {
        // An invalid post keeps the user's input. The language and currency options are rebuilt so
        // that the redisplayed dropdowns are not empty.
        if (!ModelState.IsValid)
        {
            await _adminService.PrepareLanguagesAndCurrenciesAsync(model);
            return View(XMLFeedsDefaults.CreateView, model);
        }

        await _adminService.CreateFeedAsync(model);
        // The true argument HTML-encodes the localized message text.
        _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Plugins.Misc.XMLFeedsGeneral.Notifications.Created"), true);

        // Redirecting after a successful POST means a browser refresh reloads the list instead of
        // posting the form again.
        return RedirectToAction("Configure");
    }

    public async Task<IActionResult> Edit(int id)
    {
        var model = await _adminService.PrepareEditModelAsync(id);
        // An id that gives no model sends the user back to the list instead of showing an empty
        // edit form.
        if (model == null)
            return RedirectToAction("Configure");

        return View(XMLFeedsDefaults.EditView, model);
    }

    [HttpPost]
    public async Task<IActionResult> Edit(XmlFeedListItemModel model)
    {
        // Same recovery as Create: the options are refilled and the Edit view is shown again with
        // the posted values.
        if (!ModelState.IsValid)
        {
            await _adminService.PrepareLanguagesAndCurrenciesAsync(model);
            return View(XMLFeedsDefaults.EditView, model);
        }

        // The posted Id decides which record is updated.
        await _adminService.UpdateFeedAsync(model);
        _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Plugins.Misc.XMLFeedsGeneral.Notifications.Updated"), true);

        return RedirectToAction("Configure");
    }

    #endregion
}
