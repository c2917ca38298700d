/*
 * Contract for listing, creating and bulk-deleting customer roles. It also has a lookup that takes
 * an entity name and an id list and returns role lists in a dictionary keyed by int.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Fendalia.Plugin.Misc.EshopManager.Api.DTOs.Roles;

namespace Fendalia.Plugin.Misc.EshopManager.Services.Interfaces.Roles;

public interface IEshopManagerRoleService
{
    Task<List<RoleResponseModel>> GetAllRolesAsync();
    Task<CreateRoleRequestModel> CreateNewCustomerRole(CreateRoleRequestModel roleModel);

    Task<BulkDeleteCustomerRolesResponseModel> BulkDeleteCustomerRolesAsync(
        BulkDeleteCustomerRolesRequestModel request);

    Task<Dictionary<int, List<RoleModel>>> LoadRolesByEntityIdsAsync(string entityName, List<int> entityIds);
}
