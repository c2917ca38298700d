/*
 * Prepares and saves the admin form model for a Packeta shipping option. It copies fields between
 * the entity and the model, fills the country list and the per-language locale rows, and stores
 * localized names and descriptions through the platform's localization service. DuplicateAsync
 * combines mapping, insert and locale saving to create a renamed copy, using
 * IPacketaShippingOptionService for persistence.
 */
using Fendalia.Plugin.Shipping.Packeta.Core.Domain;
using Fendalia.Plugin.Shipping.Packeta.Presentation.Models;
using Fendalia.Plugin.Shipping.Packeta.Services.Interfaces;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Core;
using Nop.Core.Domain.Localization;
using Nop.Services.Directory;
using Nop.Services.Localization;

namespace Fendalia.Plugin.Shipping.Packeta.Services.Implementations;

public class PacketaShippingOptionModelService(
    ICountryService countryService,
    IWorkContext workContext,
    ILanguageService languageService,
    ILocalizedEntityService localizedEntityService,
    IPacketaShippingOptionService optionService)
    : IPacketaShippingOptionModelService
{
    public async Task<IList<SelectListItem>> GetCountrySelectListAsync()
    {
        var languageId = (await workContext.GetWorkingLanguageAsync()).Id;
        var countries = await countryService.GetAllCountriesAsync(languageId, true);

        // Countries that share an ISO code collapse to the first one listed, and each item's value
        // is that two-letter code.
        var list = countries
            .GroupBy(c => c.TwoLetterIsoCode)
            .Select(g => g.First())
            .Select(c => new SelectListItem
            {
                Text = c.Name,
                Value = c.TwoLetterIsoCode
            })
            .ToList();

        return list;
    }

    public async Task PrepareLocalesAsync(PacketaShippingOptionModel model)
    {
        model.Locales ??= new List<PacketaShippingOptionLocalizedModel>();

        // Existing locales are left alone, so values from a posted form survive when the form is
        // shown again. Otherwise, one empty row is added for each language.
        if (model.Locales.Any())
        {
            return;
        }

        var languages = await languageService.GetAllLanguagesAsync(true);
        foreach (var language in languages)
        {
            model.Locales.Add(new PacketaShippingOptionLocalizedModel
            {
                LanguageId = language.Id
            });
        }
    }

    /// <summary>
    /// Locales are not filled here. Callers use PrepareLocalesAsync for that.
    /// </summary>
    public PacketaShippingOptionModel MapToModel(PacketaShippingOption entity)
    {
        return new PacketaShippingOptionModel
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
    }

    public PacketaShippingOption MapToEntity(PacketaShippingOptionModel model, PacketaShippingOption? entity = null)
    {
        // Id is never copied from the model. Without an entity argument the result is a new,
        // unsaved entity, and with one it keeps the stored entity's own Id.
        entity ??= new PacketaShippingOption();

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

        return entity;
    }

    public async Task SaveLocalesAsync(PacketaShippingOption entity, IList<PacketaShippingOptionLocalizedModel> locales)
    {
        if (locales == null)
            return;

        foreach (var locale in locales)
        {
            // Each locale row writes both PublicName and PublicDescription for its LanguageId,
            // including empty values.
            await localizedEntityService.SaveLocalizedValueAsync(
                entity,
                e => e.PublicName,
                locale.PublicName,
                locale.LanguageId);

            await localizedEntityService.SaveLocalizedValueAsync(
                entity,
                e => e.PublicDescription,
                locale.PublicDescription,
                locale.LanguageId);
        }
    }

    /// <summary>
    /// The suffix is added only once, compared case-insensitively. "Home" becomes "Home (copy)",
    /// "Home (copy)" stays the same, and a blank name becomes "Option (copy)".
    /// </summary>
    private static string BuildCopyName(string original)
    {
        var baseName = string.IsNullOrWhiteSpace(original) ? "Option" : original.Trim();
        const string suffix = " (copy)";
        if (!baseName.EndsWith(suffix, StringComparison.OrdinalIgnoreCase))
        {
            baseName += suffix;
        }
        return baseName;
    }

    public async Task<int> DuplicateAsync(PacketaShippingOptionModel model)
    {
        // Because MapToEntity is called without an entity, the copy gets a fresh record instead of
        // overwriting the source option.
        var newEntity = MapToEntity(model);
        newEntity.InternalName = BuildCopyName(model.InternalName);
        // The insert has to come first, because localized values are tied to the entity, and the
        // Id returned below is the one that exists after the insert.
        await optionService.InsertAsync(newEntity);

        if (model.Locales != null && model.Locales.Any())
        {
            await SaveLocalesAsync(newEntity, model.Locales);
        }

        return newEntity.Id;
    }
}
