/*
 * Bulk category request pairing category ids with target ids; both start empty.
 */
namespace Fendalia.Plugin.Misc.EshopManager.Api.DTOs.Categories;

public class CategoryBulkOperationRequestDto
{
    public List<int> CategoryIds { get; set; } = new();
    public List<int> TargetIds { get; set; } = new();
}
