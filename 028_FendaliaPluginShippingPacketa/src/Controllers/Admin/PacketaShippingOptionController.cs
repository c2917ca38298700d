/*
 * Admin pages to create, edit, duplicate and delete Packeta shipping options. Each action copies
 * the form model field by field to a PacketaShippingOption entity and saves it through the option
 * service. It then stores the per-language PublicName and PublicDescription through the localized
 * entity service, which needs the entity's Id. Views read the country list from ViewBag and a
 * locale row for each language, so PrepareCountriesAsync and PrepareLocalesAsync must run before
 * any view is rendered, including when an invalid post is shown again. After a successful save the
 * user is sent back to the plugin's Configure page, except after a duplicate, which opens the new
 * copy's edit page.
 */
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Services.Localization;
using Nop.Services.Directory;
using Nop.Services.Messages;
using Nop.Services.Plugins;
using Nop.Services.Shipping;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;
using Fendalia.Plugin.Shipping.Packeta;
using Fendalia.Plugin.Shipping.Packeta.Models;
using Fendalia.Plugin.Shipping.Packeta.Services;
using Fendalia.Plugin.Shipping.Packeta.Domain;
using System.Linq;
using System.Linq.Expressions;
using Nop.Services.Common;

namespace Fendalia.Plugin.Shipping.Packeta.Controllers.Admin;

/// <summary>
/// Only admins can reach these actions, and POST requests must carry a valid antiforgery token.
/// </summary>
[AuthorizeAdmin]
[Area(AreaNames.ADMIN)]
[AutoValidateAntiforgeryToken]
public class PacketaShippingOptionController : BasePluginController
{
    private readonly IPacketaShippingOptionService _optionService;
    private readonly INotificationService _notificationService;
    private readonly ILocalizationService _localizationService;
    private readonly ICountryService _countryService;
    private readonly IWorkContext _workContext;
    private readonly IShippingService _shippingService;
    private readonly IGenericAttributeService _genericAttributeService;
    private readonly Nop.Services.Localization.ILanguageService _languageService;
    private readonly IStoreContext _storeContext;
    private readonly ILocalizedEntityService _localizedEntityService;

    public PacketaShippingOptionController(
        IPacketaShippingOptionService optionService,
        INotificationService notificationService,
        ILocalizationService localizationService,
        ICountryService countryService,
        IWorkContext workContext,
        IShippingService shippingService,
        IGenericAttributeService genericAttributeService,
        Nop.Services.Localization.ILanguageService languageService,
        IStoreContext storeContext,
        ILocalizedEntityService localizedEntityService)
    {
        _optionService = optionService;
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

    /// <summary>
    /// Shows an empty form with one blank locale row for each language.
    /// </summary>
    [HttpGet]
    public async Task<IActionResult> Create()
    {
        var model = new PacketaShippingOptionModel();

        await PrepareCountriesAsync();
        await PrepareLocalesAsync(model);
        return View("~" + PacketaDefaults.PluginPath + "/Views/Admin/ShippingOptions/Create.cshtml", model);
    }

    [HttpPost]
    public async Task<IActionResult> Create(PacketaShippingOptionModel model)
    {
        // ViewBag is not posted back, so the country list and any missing locale rows are rebuilt
        // before the form is shown again.
        if (!ModelState.IsValid)
        {
            await PrepareCountriesAsync();
            await PrepareLocalesAsync(model);
            return View("~" + PacketaDefaults.PluginPath + "/Views/Admin/ShippingOptions/Create.cshtml", model);
        }

        // MAP: Model -> Entity
        var entity = new PacketaShippingOption
        {
            InternalName = model.InternalName,
            PublicName = model.PublicName,
            PublicDescription = model.PublicDescription,
            DisplayOrder = model.DisplayOrder,
            SortOrder = model.SortOrder,
            Enabled = model.Enabled,
            PickupPoint = model.PickupPoint,
            RequireDropoffCapability = model.RequireDropoffCapability,
            IgnoreWeightInWidget = model.IgnoreWeightInWidget,
            AlwaysShow = model.AlwaysShow,
            MinWeight = model.MinWeight,
            MaxWeight = model.MaxWeight,
            AllowedDimensionsFormula = model.AllowedDimensionsFormula,
            MinOrderTotal = model.MinOrderTotal,
            MaxOrderTotal = model.MaxOrderTotal,
            TargetCountryIso2 = model.TargetCountryIso2,
            Price = model.Price
        };

        // The insert comes before the localized values because they are keyed to the entity's Id,
        // which exists only after the insert.
        await _optionService.InsertAsync(entity);

        // Handle Localization
        foreach (var localized in model.Locales)
        {
            await _localizedEntityService.SaveLocalizedValueAsync(entity, x => x.PublicName, localized.PublicName, localized.LanguageId);
            await _localizedEntityService.SaveLocalizedValueAsync(entity, x => x.PublicDescription, localized.PublicDescription, localized.LanguageId);
        }

        _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Admin.Plugins.Saved"));

        // Both the list and the Configure page live on the Packeta controller, so every save and
        // delete returns there.
        return RedirectToAction("Configure", "Packeta");
    }

    [HttpGet]
    public async Task<IActionResult> Edit(int id)
    {
        var entity = await _optionService.GetByIdAsync(id);

        // An unknown id returns to the Configure page without any message.
        if (entity == null)
            return RedirectToAction("Configure", "Packeta");

        // MAP: Entity -> Model
        var model = new PacketaShippingOptionModel
        {
            Id = entity.Id,
            InternalName = entity.InternalName,
            PublicName = entity.PublicName,
            PublicDescription = entity.PublicDescription,
            DisplayOrder = entity.DisplayOrder,
            SortOrder = entity.SortOrder,
            Enabled = entity.Enabled,
            PickupPoint = entity.PickupPoint,
            RequireDropoffCapability = entity.RequireDropoffCapability,
            IgnoreWeightInWidget = entity.IgnoreWeightInWidget,
            AlwaysShow = entity.AlwaysShow,
            MinWeight = entity.MinWeight,
            MaxWeight = entity.MaxWeight,
            AllowedDimensionsFormula = entity.AllowedDimensionsFormula,
            MinOrderTotal = entity.MinOrderTotal,
            MaxOrderTotal = entity.MaxOrderTotal,
            TargetCountryIso2 = entity.TargetCountryIso2,
            Price = entity.Price
        };

        // Locales is filled first so that the loop below reads stored values for every language.
        await PrepareCountriesAsync();
        await PrepareLocalesAsync(model);

        // Fill Localized values
        foreach (var localized in model.Locales)
        {
            // The two falses ask for the stored value for that exact language, so empty locale
            // fields show as empty rather than inheriting the default text.
            localized.PublicName = await _localizationService.GetLocalizedAsync(entity, x => x.PublicName, localized.LanguageId, false, false);
            localized.PublicDescription = await _localizationService.GetLocalizedAsync(entity, x => x.PublicDescription, localized.LanguageId, false, false);
        }

        return View("~" + PacketaDefaults.PluginPath + "/Views/Admin/ShippingOptions/Edit.cshtml", model);
    }

    [HttpPost]
    public async Task<IActionResult> Edit(PacketaShippingOptionModel model)
    {
        if (!ModelState.IsValid)
        {
            await PrepareCountriesAsync();
            await PrepareLocalesAsync(model);
            return View("~" + PacketaDefaults.PluginPath + "/Views/Admin/ShippingOptions/Edit.cshtml", model);
        }

        // The entity is reloaded by the posted Id, and only the mapped fields are overwritten. If
        // it no longer exists, the user is redirected without a message.
        var entity = await _optionService.GetByIdAsync(model.Id);
        if (entity == null)
            return RedirectToAction("Configure", "Packeta");

        // MAP: Model -> Entity
        entity.InternalName = model.InternalName;
        entity.PublicName = model.PublicName;
        entity.PublicDescription = model.PublicDescription;
        entity.DisplayOrder = model.DisplayOrder;
        entity.SortOrder = model.SortOrder;
        entity.Enabled = model.Enabled;
        entity.PickupPoint = model.PickupPoint;
        entity.RequireDropoffCapability = model.RequireDropoffCapability;
        entity.IgnoreWeightInWidget = model.IgnoreWeightInWidget;
        entity.AlwaysShow = model.AlwaysShow;
        entity.MinWeight = model.MinWeight;
        entity.MaxWeight = model.MaxWeight;
        entity.AllowedDimensionsFormula = model.AllowedDimensionsFormula;
        entity.MinOrderTotal = model.MinOrderTotal;
        entity.MaxOrderTotal = model.MaxOrderTotal;
        entity.TargetCountryIso2 = model.TargetCountryIso2;
        entity.Price = model.Price;

        // The entity is updated before its localized values are saved, in the same order Create
        // uses.
        await _optionService.UpdateAsync(entity);

        // Handle Localization
        foreach (var localized in model.Locales)
        {
            await _localizedEntityService.SaveLocalizedValueAsync(entity, x => x.PublicName, localized.PublicName, localized.LanguageId);
            await _localizedEntityService.SaveLocalizedValueAsync(entity, x => x.PublicDescription, localized.PublicDescription, localized.LanguageId);
        }

        _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Admin.Plugins.Saved"));

        return RedirectToAction("Configure", "Packeta");
    }

    /// <summary>
    /// The success message is shown even when no option has the given id.
    /// </summary>
    [HttpPost]
    public async Task<IActionResult> Delete(int id)
    {
        var entity = await _optionService.GetByIdAsync(id);
        if (entity != null)
        {
            await _optionService.DeleteAsync(entity);
        }

        _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Admin.Plugins.Deleted"));
        return RedirectToAction("Configure", "Packeta");
    }

    /// <summary>
    /// Countries hidden in the storefront are included, so any country can be chosen as a target.
    /// Names are in the admin's working language.
    /// </summary>
    private async Task PrepareCountriesAsync()
    {
        var lang = await _workContext.GetWorkingLanguageAsync();
        var allCountries = await _countryService.GetAllCountriesAsync(lang.Id, showHidden: true);
        
        // Deduplicate by TwoLetterIsoCode to prevent "same key has already been added" exception
        var distinctCountries = allCountries
            .GroupBy(c => c.TwoLetterIsoCode)
            .Select(g => g.First())
            .ToList();

        // Each item's Value is the ISO2 code that is stored as TargetCountryIso2. For example, if
        // two countries share "CZ", only the first one returned is listed.
        ViewBag.Countries = distinctCountries
            .Select(c => new Microsoft.AspNetCore.Mvc.Rendering.SelectListItem
            {
                Text = c.Name,
                Value = c.TwoLetterIsoCode
            })
            .ToList();
    }

    /// <summary>
    /// The copy is built from the posted form values, not from the stored option, so unsaved edits
    /// in the form are copied too. When validation fails, the Edit view is shown again with the
    /// original Id, and nothing is inserted.
    /// </summary>
    [HttpPost]
    public async Task<IActionResult> Duplicate(PacketaShippingOptionModel model)
    {
        if (!ModelState.IsValid)
        {
            await PrepareCountriesAsync();
            await PrepareLocalesAsync(model);
            return View("~" + PacketaDefaults.PluginPath + "/Views/Admin/ShippingOptions/Edit.cshtml", model);
        }

        var newEntity = new PacketaShippingOption
        {
            InternalName = BuildCopyName(model.InternalName),
            PublicName = model.PublicName,
            PublicDescription = model.PublicDescription,
            DisplayOrder = model.DisplayOrder,
            SortOrder = model.SortOrder,
            Enabled = model.Enabled,
            PickupPoint = model.PickupPoint,
            RequireDropoffCapability = model.RequireDropoffCapability,
            IgnoreWeightInWidget = model.IgnoreWeightInWidget,
            AlwaysShow = model.AlwaysShow,
            MinWeight = model.MinWeight,
            MaxWeight = model.MaxWeight,
            AllowedDimensionsFormula = model.AllowedDimensionsFormula,
            MinOrderTotal = model.MinOrderTotal,
            MaxOrderTotal = model.MaxOrderTotal,
            TargetCountryIso2 = model.TargetCountryIso2,
            Price = model.Price
        };

        await _optionService.InsertAsync(newEntity); 

        // Unlike Create and Edit, this action accepts a post without locale rows.
        if (model.Locales != null)
        {
            foreach (var localized in model.Locales)
            {
                await _localizedEntityService.SaveLocalizedValueAsync(newEntity, x => x.PublicName, localized.PublicName, localized.LanguageId);
                await _localizedEntityService.SaveLocalizedValueAsync(newEntity, x => x.PublicDescription, localized.PublicDescription, localized.LanguageId);
            }
        }

        _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Plugins.Shipping.Packeta.ShippingOption.Duplicated.Success"));
        
        // This opens the new option's edit page, so the copy can be adjusted right away.
        return RedirectToAction("Edit", new { id = newEntity.Id }); 
    }

    /// <summary>
    /// Trims the name and adds " (copy)" once. For example, "Box" gives "Box (copy)", while "Box
    /// (COPY)" stays as it is because the check ignores case. A blank or null name gives "Option
    /// (copy)".
    /// </summary>
    private static string BuildCopyName(string original)
    {
        var baseName = string.IsNullOrWhiteSpace(original) ? "Option" : original.Trim();
        if (!baseName.EndsWith(" (copy)", StringComparison.OrdinalIgnoreCase))
        {
            baseName = baseName + " (copy)";
        }
        return baseName;
    }

    private async Task PrepareLocalesAsync(PacketaShippingOptionModel model)
    {
        // Hidden languages are included so their translations can be edited too. Locales is
        // appended to, not cleared; languages that already have a row (e.g. posted back) are skipped.
        var languages = await _languageService.GetAllLanguagesAsync(showHidden: true);
        foreach (var lang in languages)
        {
            if (model.Locales.Any(l => l.LanguageId == lang.Id))
                continue;
            model.Locales.Add(new PacketaShippingOptionLocalizedModel
            {
                LanguageId = lang.Id
            });
        }
    }
}
