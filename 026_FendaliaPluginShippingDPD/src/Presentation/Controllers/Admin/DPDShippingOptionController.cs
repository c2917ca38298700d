/*
 * Provides the admin create, edit, delete and duplicate pages for DPD shipping options. The model
 * service builds, saves and copies the options, and this controller handles validation, views,
 * notifications and redirects. Every path that renders a form first fills ViewBag.Countries,
 * because the views need that list and ViewBag does not survive across requests. Most finished
 * actions, and lookups that fail, go back to the plugin's Configure page on the DPD controller.
 */
using Fendalia.Plugin.Shipping.DPD.Infrastructure;
using Fendalia.Plugin.Shipping.DPD.Presentation.Models;
using Fendalia.Plugin.Shipping.DPD.Services.Interfaces;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Core;
using Nop.Services.Common;
using Nop.Services.Directory;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.Shipping;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;

namespace Fendalia.Plugin.Shipping.DPD.Presentation.Controllers.Admin;

[AuthorizeAdmin(false)]
[Area("Admin")]
[AutoValidateAntiforgeryToken]
public class DPDShippingOptionController : BasePluginController
{
    private readonly IDPDShippingOptionService _optionService;
    private readonly IDPDShippingOptionModelService _dpdShippingOptionModelService;
    private readonly INotificationService _notificationService;
    private readonly ILocalizationService _localizationService;
    private readonly ICountryService _countryService;
    private readonly IWorkContext _workContext;
    private readonly IShippingService _shippingService;
    private readonly IGenericAttributeService _genericAttributeService;
    private readonly ILanguageService _languageService;
    private readonly IStoreContext _storeContext;
    private readonly ILocalizedEntityService _localizedEntityService;

    public DPDShippingOptionController(
        IDPDShippingOptionService optionService,
        IDPDShippingOptionModelService dpdShippingOptionModelService,
        INotificationService notificationService,
        ILocalizationService localizationService,
        ICountryService countryService,
        IWorkContext workContext,
        IShippingService shippingService,
        IGenericAttributeService genericAttributeService,
        ILanguageService languageService,
        IStoreContext storeContext,
        ILocalizedEntityService localizedEntityService)
    {
        _optionService = optionService;
        _dpdShippingOptionModelService = dpdShippingOptionModelService;
        _notificationService = notificationService;
        _localizationService = localizationService;
        _countryService = countryService;
        _workContext = workContext;
        _shippingService = shippingService;
        _genericAttributeService = genericAttributeService;
        _languageService = languageService;
        _storeContext = storeContext;
        _localizedEntityService = localizedEntityService;
    }

    [HttpGet]
    public async Task<IActionResult> Create()
    {
        DPDShippingOptionModel model = await _dpdShippingOptionModelService.PrepareCreateModelAsync();

        // Countries are filled after the model is built, just before the view renders.
        await PrepareCountriesAsync();

        return View("~" + DPDDefaults.PluginPath + "/Presentation/Views/Admin/ShippingOptions/Create.cshtml", model);
    }

    [HttpPost]
    public async Task<IActionResult> Create(DPDShippingOptionModel model)
    {
        // An invalid post re-renders the same form with the user's input, so the country list has
        // to be rebuilt here as well.
        if (!ModelState.IsValid)
        {
            await PrepareCountriesAsync();

            return View("~" + DPDDefaults.PluginPath + "/Presentation/Views/Admin/ShippingOptions/Create.cshtml", model);
        }

        // The success notice is queued before the redirect so that it appears on the Configure
        // page.
        await _dpdShippingOptionModelService.CreateOptionAsync(model);
        _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Admin.Plugins.Saved"));

        return RedirectToAction("Configure", "DPD");
    }

    [HttpGet]
    public async Task<IActionResult> Edit(int id)
    {
        DPDShippingOptionModel model = await _dpdShippingOptionModelService.PrepareEditModelAsync(id);
        // When the service finds no option for the id, the user is sent back to Configure without
        // any message.
        if (model == null)
        {
            return RedirectToAction("Configure", "DPD");
        }

        await PrepareCountriesAsync();

        return View("~" + DPDDefaults.PluginPath + "/Presentation/Views/Admin/ShippingOptions/Edit.cshtml", model);
    }

    [HttpPost]
    public async Task<IActionResult> Edit(DPDShippingOptionModel model)
    {
        if (!ModelState.IsValid)
        {
            await PrepareCountriesAsync();
            return View("~" + DPDDefaults.PluginPath + "/Presentation/Views/Admin/ShippingOptions/Edit.cshtml", model);
        }

        bool updated = await _dpdShippingOptionModelService.UpdateOptionAsync(model);
        // A false result means the option could not be updated; the user is redirected without the
        // success notice.
        if (!updated)
        {
            return RedirectToAction("Configure", "DPD");
        }

        _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Admin.Plugins.Saved"));
        return RedirectToAction("Configure", "DPD");
    }

    [HttpPost]
    public async Task<IActionResult> Delete(int id)
    {
        // The deleted notice is shown whenever DeleteOptionAsync completes without throwing.
        await _dpdShippingOptionModelService.DeleteOptionAsync(id);
        _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Admin.Plugins.Deleted"));
        return RedirectToAction("Configure", "DPD");
    }

    [HttpPost]
    public async Task<IActionResult> Duplicate(DPDShippingOptionModel model)
    {
        // Validation errors re-render the Edit view, because duplication is posted from the edit
        // form.
        if (!ModelState.IsValid)
        {
            await PrepareCountriesAsync();
            return View("~" + DPDDefaults.PluginPath + "/Presentation/Views/Admin/ShippingOptions/Edit.cshtml", model);
        }

        // The copy is made from the posted model, so unsaved edits in the form go into the new
        // option and the edited original is not saved.
        int? newId = await _dpdShippingOptionModelService.DuplicateOptionAsync(model);
        // No new id means the copy was not created; the user goes back to Configure with no
        // message.
        if (!newId.HasValue)
        {
            return RedirectToAction("Configure", "DPD");
        }

        _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Plugins.Shipping.DPD.ShippingOption.Duplicated.Success"));
        // On success the user lands on the Edit page of the new copy, not of the original.
        return RedirectToAction("Edit", new { id = newId.Value });
    }

    /// <summary>
    /// Builds the country dropdown in the current working language. The list is grouped by
    /// TwoLetterIsoCode and only the first country of each group is kept, so option values are
    /// unique. For example, two entries with code CZ produce a single CZ item. Each item's value is
    /// the ISO code, not the country id.
    /// </summary>
    private async Task PrepareCountriesAsync()
    {
        int languageId = (await _workContext.GetWorkingLanguageAsync()).Id;
        var countries = (await _countryService.GetAllCountriesAsync(languageId, true))
            .GroupBy(c => c.TwoLetterIsoCode)
            .Select(g => g.First())
            .ToList();
        ViewBag.Countries = countries
            .Select(c => new SelectListItem
            {
                Text = c.Name,
                Value = c.TwoLetterIsoCode,
            })
            .ToList();
    }
}
