using Fendalia.Plugin.Shipping.PPL.Core.Domain;
using Fendalia.Plugin.Shipping.PPL.Presentation.Models;
using Microsoft.AspNetCore.Mvc.Rendering;

namespace Fendalia.Plugin.Shipping.PPL.Services.Interfaces;

/// <summary>
/// Bridges admin shipping-option models and entities, including per-language localized fields.
/// </summary>
public interface IPPLShippingOptionModelService
{
    /// <summary>
    /// Prepare model for a new shipping option
    /// </summary>
    Task<PPLShippingOptionModel> PrepareCreateModelAsync();

    /// <summary>
    /// Prepare model for edit an existing shipping option
    /// </summary>
    Task<PPLShippingOptionModel> PrepareEditModelAsync(int id);

    /// <summary>
    /// Ensures localized names/descriptions only for languages that pass ACL/mapping.
    /// </summary>
    Task EnsureLocalesAsync(PPLShippingOptionModel model);

    /// <summary>
    /// Load list of available countries for selection
    /// </summary>
    Task<IList<SelectListItem>> PrepareCountriesAsync();

    /// <summary>
    /// Create a new entity from the given model.
    /// All localized fields are set only if the target language can see.
    /// </summary>
    Task<PPLShippingOption> CreateFromModelAsync(PPLShippingOptionModel model);

    /// <summary>
    /// Update an existing entity from the given model.
    /// All localized fields are set only if the target language can see.
    /// </summary>
    Task<bool> UpdateFromModelAsync(PPLShippingOptionModel model);

    /// <summary>
    /// delete an existing entity from the given nop Id.
    /// </summary>
    Task<bool> DeleteByShippingOptionIdAsync(int id);

    /// <summary>
    /// Takes a model rather than an id and returns the new entity.
    /// </summary>
    Task<PPLShippingOption> DuplicateAsync(PPLShippingOptionModel model);
}
