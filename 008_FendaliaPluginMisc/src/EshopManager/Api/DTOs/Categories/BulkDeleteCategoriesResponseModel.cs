/*
 * Response for a bulk category delete, holding per-category results.
 */
namespace Fendalia.Plugin.Misc.EshopManager.Api.DTOs.Categories;

public class BulkDeleteCategoriesResponseModel
{
    public List<BulkDeleteCategoryItemResult> Items { get; set; } = new();
}
