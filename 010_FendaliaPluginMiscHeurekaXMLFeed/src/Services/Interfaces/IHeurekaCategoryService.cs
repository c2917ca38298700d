/*
 * Supplies Heureka categories as select list items for admin dropdowns.
 */
using Microsoft.AspNetCore.Mvc.Rendering;

namespace Fendalia.Plugin.Misc.HeurekaXMLFeed.Services.Interfaces;

public interface IHeurekaCategoryService
{
    Task<IList<SelectListItem>> GetAllCategoriesAsync();
}
