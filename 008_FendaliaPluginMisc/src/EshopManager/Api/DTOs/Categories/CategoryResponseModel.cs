/*
 * Category data returned with a success flag and message: its parent's id and name, the attached
 * roles, and whether it may be edited or deleted.
 */
using Fendalia.Plugin.Misc.EshopManager.Api.DTOs.Roles;
using Fendalia.Plugin.Misc.EshopManager.Api.DTOs.Shared;

namespace Fendalia.Plugin.Misc.EshopManager.Api.DTOs.Categories;

public class CategoryResponseModel : ResultModel, IEditDeleteFlags
{
    public int Id { get; set; }

    public string Name { get; set; }

    public int? ParentCategoryId { get; set; }

    public string ParentCategoryName { get; set; }

    public List<RoleModel> Roles { get; set; } = new();
    public bool IsEditable { get; set; }
    public bool IsDeletable { get; set; }
}
