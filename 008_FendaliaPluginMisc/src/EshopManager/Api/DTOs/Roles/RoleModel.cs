/*
 * Id and name of a role as attached to a category or product.
 */
namespace Fendalia.Plugin.Misc.EshopManager.Api.DTOs.Roles;

public class RoleModel
{
    public int Id { get; set; }

    public string Name { get; set; }
}
