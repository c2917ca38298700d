using Fendalia.Plugin.Shipping.Packeta.Core.Domain;
using Fendalia.Plugin.Shipping.Packeta.Infrastructure;
using Fendalia.Plugin.Shipping.Packeta.Presentation.Models;
using Fendalia.Plugin.Shipping.Packeta.Services.Interfaces;
using Microsoft.AspNetCore.Mvc;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;

namespace Fendalia.Plugin.Shipping.Packeta.Presentation.Controllers.Admin;

/// <summary>
/// Controller for managing Packeta shipping options in the admin panel.
/// </summary>
[Area(AreaNames.ADMIN)]
[AuthorizeAdmin]
[AutoValidateAntiforgeryToken]
public class PacketaShippingOptionController : BasePluginController
{
    #region Fields

    #region Services

    private readonly IPacketaShippingOptionModelService _optionModelService;
    private readonly IPacketaShippingOptionService _optionService;
    private readonly INotificationService _notificationService;
    private readonly ILocalizationService _localizationService;

    #endregion

    #endregion

    #region Constructor

    public PacketaShippingOptionController(
        IPacketaShippingOptionModelService optionModelService, 
        IPacketaShippingOptionService optionService,
        INotificationService notificationService,
        ILocalizationService localizationService)
    {
        _optionModelService = optionModelService;
        _optionService = optionService;
        _notificationService = notificationService;
        _localizationService = localizationService;
    }

    #endregion

    #region Create

    /// <summary>
    /// Renders the "Create" page for a new Packeta shipping option.
    /// </summary>
    /// <returns>View the page</returns>
    [HttpGet]
    public async Task<IActionResult> Create()
    {
        var model = new PacketaShippingOptionModel();
        await _optionModelService.PrepareLocalesAsync(model);
        // Pass Countries for the SelectList (Razor ViewBag)
        ViewBag.Countries = await _optionModelService.GetCountrySelectListAsync();

        return View($"~{PacketaDefaults.PluginPath}/Presentation/Views/Admin/ShippingOptions/Create.cshtml", model);
    }

    /// <summary>
    /// Handles the POST request for creating a new Packeta shipping option.
    /// Validates the model, creates the option, and redirects to the configure page.
    /// </summary>
    /// <param name="model">The view model containing the new shipping option data</param>
    /// <returns>A redirect to the configuration page or the view with validation errors</returns>
    [HttpPost]
    public async Task<IActionResult> Create(PacketaShippingOptionModel model)
    {
        // On a failed post the locale rows and the country list are rebuilt, because neither
        // survives the round trip and the view needs both to render.
        if (!ModelState.IsValid)
        {
            await _optionModelService.PrepareLocalesAsync(model);
            ViewBag.Countries = await _optionModelService.GetCountrySelectListAsync();
            return View($"~{PacketaDefaults.PluginPath}/Presentation/Views/Admin/ShippingOptions/Create.cshtml", model);
        }

        // The option is inserted before its translations are saved, so the entity has its database
        // Id when the localized values are attached to it.
        var entity = _optionModelService.MapToEntity(model);
        await _optionService.InsertAsync(entity);

        await _optionModelService.SaveLocalesAsync(entity, model.Locales);

        _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Admin.Plugins.Saved"));

        return RedirectToAction("Configure", "Packeta");
    }

    #endregion

    #region Edit

    /// <summary>
    /// Renders the "Edit" page for an existing Packeta shipping option.
    /// </summary>
    /// <param name="id">The ID of the shipping option to edit</param>
    /// <returns>View of the Edit page</returns>
    [HttpGet]
    public async Task<IActionResult> Edit(int id)
    {
        var entity = await _optionService.GetByIdAsync(id);
        if (entity is null)
            return RedirectToAction("Configure", "Packeta");

        var model = _optionModelService.MapToModel(entity);
        await _optionModelService.PrepareLocalesAsync(model);

        // Each language row is filled from stored translations; PrepareLocalesAsync supplies the
        // rows, and this loop gives them their values (empty where a language has none, not the
        // default text).
        foreach (var localized in model.Locales)
        {
            localized.PublicName = await _localizationService
                .GetLocalizedAsync(entity, e => e.PublicName, localized.LanguageId, false, false);
            localized.PublicDescription = await _localizationService
                .GetLocalizedAsync(entity, e => e.PublicDescription, localized.LanguageId, false, false);
        }
        ViewBag.Countries = await _optionModelService.GetCountrySelectListAsync();

        return View($"~{PacketaDefaults.PluginPath}/Presentation/Views/Admin/ShippingOptions/Edit.cshtml", model);
    }

    /// <summary>
    /// Handles the POST request for editing an existing Packeta shipping option.
    /// Validates the model, updates the option, saves localized properties, and redirects to configuration.
    /// </summary>
    /// <param name="model">The view model containing updated shipping option data</param>
    /// <returns>A redirect to the configuration page or the view with validation errors</returns>
    [HttpPost]
    public async Task<IActionResult> Edit(PacketaShippingOptionModel model)
    {
        if (!ModelState.IsValid)
        {
            await _optionModelService.PrepareLocalesAsync(model);
            ViewBag.Countries = await _optionModelService.GetCountrySelectListAsync();
            return View($"~{PacketaDefaults.PluginPath}/Presentation/Views/Admin/ShippingOptions/Edit.cshtml", model);
        }
        // The entity is reloaded by the posted Id, and if it is gone (for example deleted in
        // another tab) the user is sent back to configuration instead of getting an error.
        var entity = await _optionService.GetByIdAsync(model.Id);
        if (entity is null)
            return RedirectToAction("Configure", "Packeta");

        // Posted values are copied onto the tracked entity rather than into a new one, so fields
        // the form does not carry keep their stored values.
        _optionModelService.MapToEntity(model, entity);

        await _optionService.UpdateAsync(entity);

        // Translations are saved only after the update succeeds; if UpdateAsync throws, no
        // localized values are written.
        await _optionModelService.SaveLocalesAsync(entity, model.Locales);

        _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Admin.Plugins.Saved"));

        return RedirectToAction("Configure", "Packeta");
    }

    /// <summary>
    /// Handles the POST request for deleting an existing Packeta shipping option.
    /// Deletes the shipping option and redirects to the configuration page.
    /// </summary>
    /// <param name="id">The ID of the shipping option to delete</param>
    /// <returns>A redirect to the configuration page</returns>
    [HttpPost]
    public async Task<IActionResult> Delete(int id)
    {
        // Delete reports success whatever the Id is; nothing here checks that an option with that
        // Id existed.
        await _optionService.DeleteAsync(id);

        _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Admin.Plugins.Deleted"));

        return RedirectToAction("Configure", "Packeta");
    }

    /// <summary>
    /// Duplicates an existing Packeta shipping option.
    /// </summary>
    [HttpPost]
    public async Task<IActionResult> Duplicate(PacketaShippingOptionModel model)
    {
        // A duplicate request that fails validation returns to the Edit view, since the copy is
        // made from the Edit form.
        if (!ModelState.IsValid)
        {
            await _optionModelService.PrepareLocalesAsync(model);
            ViewBag.Countries = await _optionModelService.GetCountrySelectListAsync();
            return View($"~{PacketaDefaults.PluginPath}/Presentation/Views/Admin/ShippingOptions/Edit.cshtml", model);
        }

        var newId = await _optionModelService.DuplicateAsync(model);

        _notificationService.SuccessNotification(
            await _localizationService.GetResourceAsync("Plugins.Shipping.Packeta.ShippingOption.Duplicated.Success"));

        // After copying, the user lands on the new option's Edit page, not the configuration page,
        // so the copy can be adjusted at once.
        return RedirectToAction("Edit", new { id = newId });
    }
    #endregion
}
