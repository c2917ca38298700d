/*
 * Request body listing the ids of customer roles to delete; starts empty.
 */
namespace Fendalia.Plugin.Misc.EshopManager.Api.DTOs.Roles;

public class BulkDeleteCustomerRolesRequestModel
{
    public List<int> RoleIds { get; set; } = new();
}
