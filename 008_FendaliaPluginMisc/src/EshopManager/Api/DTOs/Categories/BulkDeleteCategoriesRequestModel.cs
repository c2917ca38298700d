/*
 * Request body listing the ids of categories to delete; starts empty.
 */
namespace Fendalia.Plugin.Misc.EshopManager.Api.DTOs.Categories;

public class BulkDeleteCategoriesRequestModel
{
    public List<int> CategoryIds { get; set; } = new();
}
