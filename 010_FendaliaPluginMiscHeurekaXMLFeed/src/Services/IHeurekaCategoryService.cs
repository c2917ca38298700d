/*
 * Provides the Heureka category options as select list items for dropdowns.
 */
using Microsoft.AspNetCore.Mvc.Rendering;

namespace Fendalia.Plugin.Misc.HeurekaXMLFeed.Services
{
    public interface IHeurekaCategoryService
    {
        Task<IList<SelectListItem>> GetAllCategoriesAsync();
    }
}
