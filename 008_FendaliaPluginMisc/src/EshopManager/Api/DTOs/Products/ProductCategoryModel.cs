/*
 * Id and name of one category attached to a product.
 */
namespace Fendalia.Plugin.Misc.EshopManager.Api.DTOs.Products;

public class ProductCategoryModel
{
    public int Id { get; set; }

    public string Name { get; set; }
}
