/*
 * Contract for the shipping option admin screens. It prepares create and edit models, fills
 * locales and country select lists, and then creates, updates, deletes or duplicates an option
 * from a model.
 */
using Fendalia.Plugin.Shipping.Geis.Domain;
using Fendalia.Plugin.Shipping.Geis.Models;
using Microsoft.AspNetCore.Mvc.Rendering;

namespace Fendalia.Plugin.Shipping.Geis.Interfaces;

public interface IGeisShippingOptionModelService
{
    Task<GeisShippingOptionModel> PrepareCreateModelAsync();
    Task<GeisShippingOptionModel> PrepareEditModelAsync(int id);

    Task EnsureLocalesAsync(GeisShippingOptionModel model);

    Task<IList<SelectListItem>> PrepareCountriesAsync();    

    Task<GeisShippingOption> CreateFromModelAsync(GeisShippingOptionModel model);
    /// <summary>
    /// Update reports success as a boolean, while create and duplicate return the stored option.
    /// </summary>
    Task<bool> UpdateFromModelAsync(GeisShippingOptionModel model);

    Task DeleteByShippingOptionIdAsync(int id);

    Task<GeisShippingOption> DuplicateAsync(GeisShippingOptionModel model);
}
