/*
 * Bulk product request pairing product ids with target ids; both start empty.
 */
namespace Fendalia.Plugin.Misc.EshopManager.Api.DTOs.Products;

public class ProductBulkOperationRequestDto
{
    public List<int> ProductIds { get; set; } = new();
    public List<int> TargetIds { get; set; } = new();
}
