/*
 * Manages customer roles for the e-shop management API: it lists roles with edit and delete flags,
 * creates a role after checking for duplicates, bulk-deletes roles, and groups roles by entity
 * from ACL records. A fixed set of system names is treated as protected. Listing marks those roles
 * as not editable or deletable, and bulk delete refuses them. Deleting a role first removes its
 * customer mappings and ACL records and then the role itself. Creation and bulk delete put
 * failures into the response's IsSuccess and Message instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Nop.Core;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Security;
using Nop.Data;
using Nop.Services.Customers;
using Nop.Services.Logging;
using Fendalia.Plugin.Misc.EshopManager.Api.DTOs.Roles;
using Fendalia.Plugin.Misc.EshopManager.Services.Interfaces.Roles;

namespace Fendalia.Plugin.Misc.EshopManager.Services.Implementations.Roles;

public class EshopManagerRoleService : IEshopManagerRoleService
{
    /// <summary>
    /// The set compares case-insensitively, so "administrators" matches too. Roles whose system
    /// name is in it are flagged as not editable or deletable and are skipped by bulk delete.
    /// </summary>
    private static readonly HashSet<string> ProtectedSystemNames = new(StringComparer.OrdinalIgnoreCase)
    {
        "Administrators",
        "Registered",
        "Guests",
        "Vendors",
        "ForumModerators"
    };

    private readonly ICustomerService _customerService;
    private readonly IRepository<AclRecord> _aclRecordRepository;
    private readonly IRepository<CustomerCustomerRoleMapping> _customerRoleMappingRepository;
    private readonly IRepository<CustomerRole> _customerRoleRepository;
    private readonly ILogger _logger;

    public EshopManagerRoleService(
        ICustomerService customerService,
        IRepository<AclRecord> aclRecordRepository,
        IRepository<CustomerCustomerRoleMapping> customerRoleMappingRepository,
        IRepository<CustomerRole> customerRoleRepository,
        ILogger logger)
    {
        _customerService = customerService;
        _aclRecordRepository = aclRecordRepository;
        _customerRoleMappingRepository = customerRoleMappingRepository;
        _customerRoleRepository = customerRoleRepository;
        _logger = logger;
    }

    /// <summary>
    /// Roles come from the customer service called with false and are sorted by display name. Every
    /// returned item has IsSuccess set to true, and exceptions are not caught here.
    /// </summary>
    public async Task<List<RoleResponseModel>> GetAllRolesAsync()
    {
        var roles = await _customerService.GetAllCustomerRolesAsync(false);

        return roles
            .OrderBy(r => r.Name)
            .Select(r =>
            {
                // A null system name becomes empty so the set lookup gets a non-null key. Since
                // the empty name is not in the set, such a role is reported as editable and
                // deletable.
                var systemName = r.SystemName ?? string.Empty;
                var isProtected = ProtectedSystemNames.Contains(systemName);

                var item = new RoleResponseModel
                {
                    Id = r.Id,
                    Name = r.Name,
                    SystemName = r.SystemName,
                    IsEditable = !isProtected,
                    IsDeletable = !isProtected,
                    Active = r.Active
                };

                item.IsSuccess = true;
                return item;
            })
            .ToList();
    }

    /// <summary>
    /// Returns the same request object, trimmed and filled with Id, IsSuccess and Message. Only a
    /// null request gets a fresh model.
    /// </summary>
    public async Task<CreateRoleRequestModel> CreateNewCustomerRole(CreateRoleRequestModel roleModel)
    {
        if (roleModel == null)
        {
            return new CreateRoleRequestModel
            {
                IsSuccess = false,
                Message = "Request is null."
            };
        }

        // Trimming before validation makes a whitespace-only name count as empty and stores names
        // without surrounding spaces.
        roleModel.Name = roleModel.Name?.Trim();
        roleModel.SystemName = roleModel.SystemName?.Trim();

        if (string.IsNullOrWhiteSpace(roleModel.Name) || string.IsNullOrWhiteSpace(roleModel.SystemName))
        {
            roleModel.IsSuccess = false;
            roleModel.Message = "Name or SystemName is empty.";
            return roleModel;
        }

        // The system name must be unique. The failure message includes the id of the role that
        // already has it.
        var existsBySystemName = await _customerService.GetCustomerRoleBySystemNameAsync(roleModel.SystemName);
        if (existsBySystemName != null)
        {
            roleModel.IsSuccess = false;
            roleModel.Message = $"Role with that system name already exists. Existing role id: {existsBySystemName.Id}";
            return roleModel;
        }
        
        // Display names are compared ignoring case against the roles this call returns, so an
        // existing "Editors" blocks "editors".
        var existsByName = (await _customerService.GetAllCustomerRolesAsync(false))
            .Any(r => string.Equals(r.Name, roleModel.Name, StringComparison.OrdinalIgnoreCase));

        if (existsByName)
        {
            roleModel.IsSuccess = false;
            roleModel.Message = "Role with that name already exists.";
            return roleModel;
        }

        try
        {
            var entity = new CustomerRole
            {
                Name = roleModel.Name,
                SystemName = roleModel.SystemName,
                Active = roleModel.Active
            };

            await _customerService.InsertCustomerRoleAsync(entity);

            // The new id is read from the entity after the insert call, which this code relies on
            // to fill it.
            roleModel.Id = entity.Id;
            roleModel.IsSuccess = true;
            roleModel.Message = "Role created.";
            return roleModel;
        }
        catch (Exception ex)
        {
            // An insert error becomes a failed result carrying the exception text; it is not
            // rethrown.
            roleModel.IsSuccess = false;
            roleModel.Message = "Error creating new role: " + ex.Message;
            return roleModel;
        }
    }
    
    /// <summary>
    /// A null or empty id list gives a response with no items. Otherwise there is one item per
    /// distinct positive id, e.g. [3, 3, 0, 5] yields items for 3 and 5 only.
    /// </summary>
    public async Task<BulkDeleteCustomerRolesResponseModel> BulkDeleteCustomerRolesAsync(BulkDeleteCustomerRolesRequestModel request)
    {
        var response = new BulkDeleteCustomerRolesResponseModel();

        if (request?.RoleIds == null || request.RoleIds.Count == 0)
        {
            return response;
        }

        var uniqueIds = request.RoleIds
            .Where(id => id > 0)
            .Distinct()
            .ToList();

        foreach (var roleId in uniqueIds)
        {
            var item = new BulkDeleteCustomerRoleItemResult
            {
                RoleId = roleId
            };

            try
            {
                var role = await _customerService.GetCustomerRoleByIdAsync(roleId);
                if (role == null)
                {
                    item.IsSuccess = false;
                    item.Message = "Role not found.";
                    response.Items.Add(item);
                    continue;
                }

                var systemName = role.SystemName ?? string.Empty;
                if (!string.IsNullOrWhiteSpace(systemName) && ProtectedSystemNames.Contains(systemName))
                {
                    item.IsSuccess = false;
                    item.Message = $"Role '{systemName}' is protected and cannot be deleted.";
                    response.Items.Add(item);
                    continue;
                }

                // Mappings and ACL rows are removed before the role so that none is left pointing
                // at it. These steps run one after another; if a later step throws, the catch
                // below records the message and the earlier removals stay done.
                var removedFromCustomers = await RemoveRoleFromAllCustomersAsync(role.Id);
                var removedAclRecords = await RemoveAclRecordsForRoleAsync(role.Id);

                await _customerService.DeleteCustomerRoleAsync(role);

                item.IsSuccess = true;
                item.Message = $"Deleted. Removed from customers: {removedFromCustomers}, removed ACL records: {removedAclRecords}.";
            }
            catch (Exception ex)
            {
                item.IsSuccess = false;
                item.Message = ex.Message;
            }

            // Success and caught exceptions are added here. The not-found and protected branches
            // add their item themselves and continue past this line.
            response.Items.Add(item);
        }

        return response;
    }
    
    /// <summary>
    /// Loads every mapping for the role into memory and deletes them in one call. Returns how many
    /// were removed, or 0 without calling delete.
    /// </summary>
    private async Task<int> RemoveRoleFromAllCustomersAsync(int roleId)
    {
        var mappings = _customerRoleMappingRepository.Table
            .Where(m => m.CustomerRoleId == roleId)
            .ToList();

        if (mappings.Count == 0)
        {
            return 0;
        }

        await _customerRoleMappingRepository.DeleteAsync(mappings, true);
        return mappings.Count;
    }
    
    /// <summary>
    /// Same pattern as the mapping removal, applied to ACL records that reference the role.
    /// </summary>
    private async Task<int> RemoveAclRecordsForRoleAsync(int customerRoleId)
    {
        var records = _aclRecordRepository.Table
            .Where(x => x.CustomerRoleId == customerRoleId)
            .ToList();

        if (records.Count == 0)
        {
            return 0;
        }

        await _aclRecordRepository.DeleteAsync(records, true);
        return records.Count;
    }

    /// <summary>
    /// Maps each entity id to its roles (id and name), sorted by name ignoring case. Entities
    /// without matching ACL rows are absent. A blank entity name, a null or empty list, or no
    /// positive ids gives an empty dictionary.
    /// </summary>
    public async Task<Dictionary<int, List<RoleModel>>> LoadRolesByEntityIdsAsync(string entityName, List<int> entityIds)
    {
        var result = new Dictionary<int, List<RoleModel>>();

        if (string.IsNullOrWhiteSpace(entityName) || entityIds == null || entityIds.Count == 0)
            return result;

        try
        {
            var uniqueIds = entityIds.Where(id => id > 0).Distinct().ToList();
            if (uniqueIds.Count == 0)
                return result;

            // A single query fetches the entity and role id pairs for all requested ids at once.
            var aclRows = await _aclRecordRepository.Table
                .Where(a => a.EntityName == entityName && uniqueIds.Contains(a.EntityId))
                .Select(a => new
                {
                    EntityId = a.EntityId,
                    RoleId = a.CustomerRoleId
                })
                .ToListAsync();

            if (aclRows.Count == 0)
                return result;

            var roleIds = aclRows.Select(x => x.RoleId).Distinct().ToList();

            // Role names are fetched in one query and keyed by id for the lookup below.
            var roleNames = await _customerRoleRepository.Table
                .Where(r => roleIds.Contains(r.Id))
                .Select(r => new
                {
                    Id = r.Id,
                    Name = r.Name
                })
                .ToDictionaryAsync(x => x.Id, x => x.Name);

            foreach (var link in aclRows)
            {
                // ACL rows whose role id has no role row are skipped.
                if (!roleNames.TryGetValue(link.RoleId, out var roleName))
                    continue;

                if (!result.TryGetValue(link.EntityId, out var list))
                {
                    list = new List<RoleModel>();
                    result[link.EntityId] = list;
                }

                // Duplicate ACL rows for the same entity and role produce only one entry.
                if (!list.Any(x => x.Id == link.RoleId))
                {
                    list.Add(new RoleModel
                    {
                        Id = link.RoleId,
                        Name = roleName
                    });
                }
            }

            foreach (var kv in result)
            {
                kv.Value.Sort((a, b) => string.Compare(a.Name, b.Name, StringComparison.OrdinalIgnoreCase));
            }
        }
        catch (Exception ex)
        {
            // Errors are logged as a warning and not rethrown. The caller gets whatever was built
            // before the failure, possibly unsorted.
            await _logger.WarningAsync($"EshopManager: nepodařilo se načíst role pro entity '{entityName}': {ex.Message}");
        }

        return result;
    }
}
