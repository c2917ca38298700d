using Fendalia.Plugin.Shipping.Geis.Domain;
using Fendalia.Plugin.Shipping.Geis.Interfaces;
using Fendalia.Plugin.Shipping.Geis.Models;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Core;
using Nop.Services.Directory;
using Nop.Services.Localization;

namespace Fendalia.Plugin.Shipping.Geis.Services;

/// <summary>
/// Admin-side bridge between the shipping option entity and its edit model, including the
/// per-language public name and description.
/// </summary>
public class GeisShippingOptionModelService : IGeisShippingOptionModelService
{
    private readonly IGeisShippingOptionService _optionService;
    private readonly ICountryService _countryService;
    private readonly IWorkContext _workContext;
    private readonly ILanguageService _languageService;
    private readonly ILocalizedEntityService _localizedEntityService;
    private readonly ILocalizationService _localizationService;

    public GeisShippingOptionModelService(
        IGeisShippingOptionService optionService,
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

    public async Task<GeisShippingOptionModel> PrepareCreateModelAsync()
    {
        var model = new GeisShippingOptionModel();
        await EnsureLocalesAsync(model);
        return model;
    }

    /// <summary>
    /// Null when no option has this id.
    /// </summary>
    public async Task<GeisShippingOptionModel> PrepareEditModelAsync(int id)
    {
        var entity = await _optionService.GetByIdAsync(id);
        if (entity == null)
            return null!;

        var model = new GeisShippingOptionModel { Id = entity.Id };
        Copy(entity, model);
        await EnsureLocalesAsync(model);
        foreach (var locale in model.Locales)
        {
            locale.PublicName = await _localizationService.GetLocalizedAsync(entity, e => e.PublicName, locale.LanguageId, returnDefaultValue: true);
            locale.PublicDescription = await _localizationService.GetLocalizedAsync(entity, e => e.PublicDescription, locale.LanguageId, returnDefaultValue: true);
        }

        return model;
    }

    /// <summary>
    /// Rows are added only when the list is empty, so locales posted back from a form are kept.
    /// </summary>
    public async Task EnsureLocalesAsync(GeisShippingOptionModel model)
    {
        model.Locales ??= new List<GeisShippingOptionLocalizedModel>();
        if (model.Locales.Count > 0)
            return;

        foreach (var language in await _languageService.GetAllLanguagesAsync(true))
            model.Locales.Add(new GeisShippingOptionLocalizedModel { LanguageId = language.Id });
    }

    /// <summary>
    /// One item per two-letter code, so countries sharing a code give no duplicate values.
    /// </summary>
    public async Task<IList<SelectListItem>> PrepareCountriesAsync()
    {
        var languageId = (await _workContext.GetWorkingLanguageAsync()).Id;
        var countries = await _countryService.GetAllCountriesAsync(languageId, true);

        return countries
            .GroupBy(c => c.TwoLetterIsoCode)
            .Select(g => new SelectListItem { Text = g.First().Name, Value = g.Key })
            .ToList();
    }

    public async Task<GeisShippingOption> CreateFromModelAsync(GeisShippingOptionModel model)
    {
        var entity = new GeisShippingOption();
        Copy(model, entity);
        await _optionService.InsertAsync(entity);
        await SaveLocalesAsync(entity, model);
        return entity;
    }

    public async Task<bool> UpdateFromModelAsync(GeisShippingOptionModel model)
    {
        var entity = await _optionService.GetByIdAsync(model.Id);
        if (entity == null)
            return false;

        Copy(model, entity);
        await _optionService.UpdateAsync(entity);
        await SaveLocalesAsync(entity, model);
        return true;
    }

    public async Task DeleteByShippingOptionIdAsync(int id)
    {
        var entity = await _optionService.GetByIdAsync(id);
        if (entity != null)
            await _optionService.DeleteAsync(entity);
    }

    /// <summary>
    /// Inserts a copy of the posted option as a new row, its internal name marked as a copy.
    /// </summary>
    public async Task<GeisShippingOption> DuplicateAsync(GeisShippingOptionModel model)
    {
        var entity = new GeisShippingOption();
        Copy(model, entity);
        entity.InternalName = string.IsNullOrWhiteSpace(model.InternalName) ? "Option (copy)" : model.InternalName + " (copy)";
        await _optionService.InsertAsync(entity);
        await SaveLocalesAsync(entity, model);
        return entity;
    }

    private static void Copy(GeisShippingOption from, GeisShippingOptionModel to)
    {
        to.InternalName = from.InternalName;
        to.PublicName = from.PublicName;
        to.PublicDescription = from.PublicDescription;
        to.DisplayOrder = from.DisplayOrder;
        to.Enabled = from.Enabled;
        to.PickupPoint = from.PickupPoint;
        to.MinWeight = from.MinWeight;
        to.MaxWeight = from.MaxWeight;
        to.MinOrderTotal = from.MinOrderTotal;
        to.MaxOrderTotal = from.MaxOrderTotal;
        to.AllowedDimensionsFormula = from.AllowedDimensionsFormula ?? string.Empty;
        to.TargetCountryIso2 = from.TargetCountryIso2;
        to.Zone1Price = from.Zone1Price;
        to.Zone2Price = from.Zone2Price;
        to.Zone3Price = from.Zone3Price;
        to.Zone4Price = from.Zone4Price;
    }

    private static void Copy(GeisShippingOptionModel from, GeisShippingOption to)
    {
        to.InternalName = from.InternalName;
        to.PublicName = from.PublicName ?? string.Empty;
        to.PublicDescription = from.PublicDescription ?? string.Empty;
        to.DisplayOrder = from.DisplayOrder;
        to.Enabled = from.Enabled;
        to.PickupPoint = from.PickupPoint;
        to.MinWeight = from.MinWeight;
        to.MaxWeight = from.MaxWeight;
        to.MinOrderTotal = from.MinOrderTotal;
        to.MaxOrderTotal = from.MaxOrderTotal;
        to.AllowedDimensionsFormula = from.AllowedDimensionsFormula;
        to.TargetCountryIso2 = from.TargetCountryIso2;
        to.Zone1Price = from.Zone1Price;
        to.Zone2Price = from.Zone2Price;
        to.Zone3Price = from.Zone3Price;
        to.Zone4Price = from.Zone4Price;
    }

    /// <summary>
    /// Localized values are keyed by the entity id, so they are saved after the insert.
    /// </summary>
    private async Task SaveLocalesAsync(GeisShippingOption entity, GeisShippingOptionModel model)
    {
        if (model.Locales == null)
            return;

        foreach (var locale in model.Locales)
        {
            await _localizedEntityService.SaveLocalizedValueAsync(entity, e => e.PublicName, locale.PublicName, locale.LanguageId);
            await _localizedEntityService.SaveLocalizedValueAsync(entity, e => e.PublicDescription, locale.PublicDescription, locale.LanguageId);
        }
    }
}
