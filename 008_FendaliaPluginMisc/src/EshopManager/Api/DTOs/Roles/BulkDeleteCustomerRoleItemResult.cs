/*
 * Outcome of deleting one customer role: success, message and its id.
 */
using Fendalia.Plugin.Misc.EshopManager.Api.DTOs.Shared;

namespace Fendalia.Plugin.Misc.EshopManager.Api.DTOs.Roles;

public class BulkDeleteCustomerRoleItemResult : ResultModel
{
    public int RoleId { get; set; }
}
