/*
 * Outcome of deleting one category: success, message and its id.
 */
using Fendalia.Plugin.Misc.EshopManager.Api.DTOs.Shared;

namespace Fendalia.Plugin.Misc.EshopManager.Api.DTOs.Categories;

public class BulkDeleteCategoryItemResult : ResultModel
{
    public int CategoryId { get; set; }
}
