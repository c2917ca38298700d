/*
 * Supplies the Zbozi.cz category choices as select-list items for admin dropdowns.
 */
using Microsoft.AspNetCore.Mvc.Rendering;

namespace Fendalia.Plugin.Misc.ZboziCzXMLFeed.Services;

public interface IZboziCzCategoryService
{
    Task<IList<SelectListItem>> GetAllCategoriesAsync();
}
