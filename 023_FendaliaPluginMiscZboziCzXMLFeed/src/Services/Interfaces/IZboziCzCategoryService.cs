/*
 * Supplies Zbozi.cz categories as select list items.
 */
using Microsoft.AspNetCore.Mvc.Rendering;

namespace Fendalia.Plugin.Misc.ZboziCzXMLFeed.Services.Interfaces;

public interface IZboziCzCategoryService
{
    Task<IList<SelectListItem>> GetAllCategoriesAsync();
}
