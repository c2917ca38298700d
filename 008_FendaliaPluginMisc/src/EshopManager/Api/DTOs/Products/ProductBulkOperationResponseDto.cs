/*
 * Response for a bulk product operation, listing per-product item results.
 */
namespace Fendalia.Plugin.Misc.EshopManager.Api.DTOs.Products;

public class ProductBulkOperationResponseDto
{
    public List<ProductBulkOperationItemResultDto> Items { get; set; } = new();
}
