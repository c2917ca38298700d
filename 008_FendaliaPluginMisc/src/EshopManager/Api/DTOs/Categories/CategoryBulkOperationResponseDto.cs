/*
 * Response for a bulk category operation, listing per-category item results.
 */
namespace Fendalia.Plugin.Misc.EshopManager.Api.DTOs.Categories;

public class CategoryBulkOperationResponseDto
{
    public List<CategoryBulkOperationItemResultDto> Items { get; set; } = new();
}
