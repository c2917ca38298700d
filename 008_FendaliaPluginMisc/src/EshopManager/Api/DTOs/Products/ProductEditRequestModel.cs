/*
 * Request body for editing a product's SKU name and number by Id.
 */
namespace Fendalia.Plugin.Misc.EshopManager.Api.DTOs.Products;

public class ProductEditRequestModel
{
    public int Id { get; set; }

    public string SKUName { get; set; }

    public string SKUNumber { get; set; }
}
