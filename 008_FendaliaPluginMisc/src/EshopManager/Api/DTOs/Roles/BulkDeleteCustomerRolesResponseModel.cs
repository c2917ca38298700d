/*
 * Response for a bulk role delete, listing per-role results.
 */
namespace Fendalia.Plugin.Misc.EshopManager.Api.DTOs.Roles;

public class BulkDeleteCustomerRolesResponseModel
{
    public List<BulkDeleteCustomerRoleItemResult> Items { get; set; } = new();
}
