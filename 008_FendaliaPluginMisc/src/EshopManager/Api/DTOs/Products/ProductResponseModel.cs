/*
 * Product data returned with a success flag and message: SKU name and number, attached categories
 * and roles, and whether it may be edited or deleted.
 */
using Fendalia.Plugin.Misc.EshopManager.Api.DTOs.Roles;
using Fendalia.Plugin.Misc.EshopManager.Api.DTOs.Shared;

namespace Fendalia.Plugin.Misc.EshopManager.Api.DTOs.Products;

public class ProductResponseModel : ResultModel, IEditDeleteFlags
{
    public int Id { get; set; }

    public string SKUName { get; set; }

    public string SKUNumber { get; set; }

    public List<ProductCategoryModel> Categories { get; set; } = new();
    public List<RoleModel> Roles { get; set; } = new();
    public bool IsEditable { get; set; }
    public bool IsDeletable { get; set; }
}
