/*
 * Translates between the admin model for a PPL shipping option and its stored entity, and carries
 * out create, edit, duplicate and delete through IPPLShippingOptionService. The localized public
 * name and description are kept in the model as one locale entry per language. EnsureLocalesAsync
 * creates these entries, PrepareEditModelAsync fills their values, and SaveLocalesAsync writes
 * them back after the entity is inserted or updated. Fields are copied by three hand-written
 * mappers, so a new field has to be added to each one. PrepareCountriesAsync supplies a country
 * select list keyed by two-letter ISO code.
 */
using System.Linq.Expressions;
using Fendalia.Plugin.Shipping.PPL.Core.Domain;
using Fendalia.Plugin.Shipping.PPL.Presentation.Models;
using Fendalia.Plugin.Shipping.PPL.Services.Interfaces;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Core;
using Nop.Core.Domain.Localization;
using Nop.Services.Directory;
using Nop.Services.Localization;

namespace Fendalia.Plugin.Shipping.PPL.Services.Implementations;

public class PPLShippingOptionModelService : IPPLShippingOptionModelService
{
    private readonly IPPLShippingOptionService _optionService;
    private readonly ICountryService _countryService;
    private readonly IWorkContext _workContext;
    private readonly ILanguageService _languageService;
    private readonly ILocalizedEntityService _localizedEntityService;
    private readonly ILocalizationService _localizationService;

    public PPLShippingOptionModelService(
        IPPLShippingOptionService optionService,
        ICountryService countryService,
        IWorkContext workContext,
        ILanguageService languageService,
        ILocalizedEntityService localizedEntityService,
        ILocalizationService localizationService)
    {
        _optionService = optionService;
        _countryService = countryService;
        _workContext = workContext;
        _languageService = languageService;
        _localizedEntityService = localizedEntityService;
        _localizationService = localizationService;
    }

    public async Task<PPLShippingOptionModel> PrepareCreateModelAsync()
    {
        var model = new PPLShippingOptionModel();
        // The new entries carry only a LanguageId, so the form starts with empty per-language
        // fields.
        await EnsureLocalesAsync(model);
        return model;
    }

    public async Task<PPLShippingOptionModel?> PrepareEditModelAsync(int id)
    {
        var entity = await _optionService.GetByIdAsync(id);
        if (entity == null)
            return null;

        // MapEntityToModel leaves Locales unset, so EnsureLocalesAsync always builds a fresh entry
        // per language here before the values are loaded.
        var model = MapEntityToModel(entity);
        await EnsureLocalesAsync(model);

        foreach (var locale in model.Locales)
        {
            // With returnDefaultValue true, a language with no saved translation shows the
            // entity's own PublicName rather than an empty field.
            locale.PublicName = await _localizationService.GetLocalizedAsync(
                entity,
                e => e.PublicName,
                locale.LanguageId,
                returnDefaultValue: true);

            locale.PublicDescription = await _localizationService.GetLocalizedAsync(
                entity,
                e => e.PublicDescription,
                locale.LanguageId,
                returnDefaultValue: true);
        }

        return model;
    }

    public async Task EnsureLocalesAsync(PPLShippingOptionModel model)
    {
        // An existing non-empty list is kept as is, for example one posted back from the form, and
        // only a null or empty list is filled.
        model.Locales ??= new List<PPLShippingOptionLocalizedModel>();

        if (model.Locales.Count > 0)
            return;

        // Passing true also includes hidden languages, so translations can be edited for every
        // language.
        var languages = await _languageService.GetAllLanguagesAsync(true);
        foreach (var language in languages)
        {
            model.Locales.Add(new PPLShippingOptionLocalizedModel
            {
                LanguageId = language.Id
            });
        }
    }

    public async Task<IList<SelectListItem>> PrepareCountriesAsync()
    {
        var languageId = (await _workContext.GetWorkingLanguageAsync()).Id;

        // Country names come in the admin's working language, and hidden countries are included.
        var countries = await _countryService.GetAllCountriesAsync(languageId, true);

        // Several countries can share an ISO code. Keeping only the first one per code makes every
        // option value unique.
        return countries
            .GroupBy(c => c.TwoLetterIsoCode)
            .Select(g => g.First())          // jeden záznam pro každý kód
            .ToList()
            .Select(c => new SelectListItem
            {
                Text = c.Name,
                Value = c.TwoLetterIsoCode
            })
            .ToList();
    }

    public async Task<PPLShippingOption> CreateFromModelAsync(PPLShippingOptionModel model)
    {
        var entity = MapModelToEntity(model);
        // The insert must come before SaveLocalesAsync, because localized values are stored
        // against the entity's Id, which the insert sets.
        await _optionService.InsertAsync(entity);
        await SaveLocalesAsync(entity, model);
        return entity;
    }

    public async Task<bool> UpdateFromModelAsync(PPLShippingOptionModel model)
    {
        // An Id that no longer exists returns false, and nothing is written.
        var entity = await _optionService.GetByIdAsync(model.Id);
        if (entity == null)
            return false;

        UpdateEntityFromModel(entity, model);

        await _optionService.UpdateAsync(entity);
        // Localized values are saved only after the base row is updated, so each translation is
        // written in addition to the default PublicName and PublicDescription.
        await SaveLocalesAsync(entity, model);

        return true;
    }

    public async Task<bool> DeleteByShippingOptionIdAsync(int id)
    {
        // A missing option returns false rather than throwing, so a repeated delete is reported as
        // not found.
        var entity = await _optionService.GetByIdAsync(id);
        if (entity == null)
            return false;
        
        await _optionService.DeleteAsync(entity);
        return true;
    }
    
    public async Task<PPLShippingOption> DuplicateAsync(PPLShippingOptionModel model)
    {
        // The copy is built from the posted model rather than the stored row, so unsaved form
        // edits go into it; only InternalName gets the copy suffix.
        var newEntity = MapModelToEntity(model);
        newEntity.InternalName = Helpers.NameHelper.BuildCopyName(model.InternalName);
        await _optionService.InsertAsync(newEntity);

        if (model.Locales is not null)
        {
            
            // The per-language names and descriptions in the form are saved for the new entity as
            // well.
            await SaveLocalesAsync(newEntity, model);
        }

        return newEntity;
    }
    
    /// <summary>
    /// Locales is not set here; callers add it afterwards with EnsureLocalesAsync.
    /// </summary>
    private static PPLShippingOptionModel MapEntityToModel(PPLShippingOption entity) =>
        new()
        {
            Id = entity.Id,
            InternalName = entity.InternalName,
            PublicName = entity.PublicName,
            PublicDescription = entity.PublicDescription,
            DisplayOrder = entity.DisplayOrder,
            Enabled = entity.Enabled,
            PickupPoint = entity.PickupPoint,
            AllowBoxDelivery = entity.AllowBoxDelivery,
            MinWeight = entity.MinWeight,
            MaxWeight = entity.MaxWeight,
            AllowedDimensionsFormula = entity.AllowedDimensionsFormula,
            MinOrderTotal = entity.MinOrderTotal,
            MaxOrderTotal = entity.MaxOrderTotal,
            TargetCountryIso2 = entity.TargetCountryIso2,
            Price = entity.Price
        };

    /// <summary>
    /// Id is copied too, alongside every field that MapEntityToModel reads.
    /// </summary>
    private static PPLShippingOption MapModelToEntity(PPLShippingOptionModel model) =>
        new()
        {
            Id = model.Id,
            InternalName = model.InternalName,
            PublicName = model.PublicName,
            PublicDescription = model.PublicDescription,
            DisplayOrder = model.DisplayOrder,
            Enabled = model.Enabled,
            PickupPoint = model.PickupPoint,
            AllowBoxDelivery = model.AllowBoxDelivery,
            MinWeight = model.MinWeight,
            MaxWeight = model.MaxWeight,
            AllowedDimensionsFormula = model.AllowedDimensionsFormula,
            MinOrderTotal = model.MinOrderTotal,
            MaxOrderTotal = model.MaxOrderTotal,
            TargetCountryIso2 = model.TargetCountryIso2,
            Price = model.Price
        };

    /// <summary>
    /// Copies the same fields as the mappers except Id, so the loaded row keeps its identity while
    /// it is updated.
    /// </summary>
    private static void UpdateEntityFromModel(PPLShippingOption entity, PPLShippingOptionModel model)
    {
        entity.InternalName = model.InternalName;
        entity.PublicName = model.PublicName;
        entity.PublicDescription = model.PublicDescription;
        entity.DisplayOrder = model.DisplayOrder;
        entity.Enabled = model.Enabled;
        entity.PickupPoint = model.PickupPoint;
        entity.AllowBoxDelivery = model.AllowBoxDelivery;
        entity.MinWeight = model.MinWeight;
        entity.MaxWeight = model.MaxWeight;
        entity.AllowedDimensionsFormula = model.AllowedDimensionsFormula;
        entity.MinOrderTotal = model.MinOrderTotal;
        entity.MaxOrderTotal = model.MaxOrderTotal;
        entity.TargetCountryIso2 = model.TargetCountryIso2;
        entity.Price = model.Price;
    }

    /// <summary>
    /// For each locale, both public name and description are written under that locale's language;
    /// a null list saves nothing.
    /// </summary>
    private async Task SaveLocalesAsync(PPLShippingOption entity, PPLShippingOptionModel model)
    {
        if (model.Locales == null)
            return;

        foreach (var locale in model.Locales)
        {
            await _localizedEntityService.SaveLocalizedValueAsync(
                entity,
                e => e.PublicName,
                locale.PublicName,
                locale.LanguageId);

            await _localizedEntityService.SaveLocalizedValueAsync(
                entity,
                e => e.PublicDescription,
                locale.PublicDescription,
                locale.LanguageId);
        }
    }
    
}
