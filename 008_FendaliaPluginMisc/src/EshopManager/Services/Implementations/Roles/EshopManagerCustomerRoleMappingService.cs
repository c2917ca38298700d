/*
 * Assigns customer roles to, or removes them from, a batch of customers and returns one result
 * item per customer describing the outcome. Both operations normalize the incoming ids through
 * IdsHelper, look up which customers exist, record a "Customer not found." item for each missing
 * one, and then compare against the customer-role mapping table. Adding builds all new mappings in
 * memory and inserts them in a single call, while removal loads the matching mappings, counts them
 * per customer and deletes them in a single call. Result items are built through the shared Build
 * helper.
 */
using Fendalia.Plugin.Misc.EshopManager.Services.Helpers;
using Fendalia.Plugin.Misc.EshopManager.Services.Interfaces.Roles;
using Fendalia.Plugin.Misc.EshopManagerApi.DTOs.Customers;
using Nop.Core.Domain.Customers;
using Nop.Data;
using System.Linq;

namespace Fendalia.Plugin.Misc.EshopManager.Services.Implementations.Roles;
public class EshopManagerCustomerRoleMappingService : IEshopManagerCustomerRoleMappingService
{

    #region Fields
    private readonly IRepository<CustomerCustomerRoleMapping> _customerRoleMappingRepository;
    private readonly IRepository<Customer> _customerRepository;
    private readonly IRepository<CustomerRole> _customerRoleRepository;
    #endregion
    #region Ctor

    public EshopManagerCustomerRoleMappingService(IRepository<CustomerCustomerRoleMapping> customerRoleMappingRepository, IRepository<Customer> customerRepository, IRepository<CustomerRole> customerRoleRepository)
    {
        _customerRoleMappingRepository = customerRoleMappingRepository;
        _customerRepository = customerRepository;
        _customerRoleRepository = customerRoleRepository;
    }
    #endregion

    /// <summary>
    /// Worked example: customers {1,2}, roles {5,6}, existing mapping (1,5) gives three new
    /// mappings: (1,6), (2,5) and (2,6). Customer 1 is reported with AffectedCount 1 and customer 2
    /// with AffectedCount 2.
    /// </summary>
    public async Task<CustomerBulkOperationResponseDto> AddRolesToCustomersAsync(CustomerBulkOperationRequestDto request)
    {
        var response = new CustomerBulkOperationResponseDto();

        var customerIds = IdsHelper.Normalize(request?.CustomerIds);
        // An empty customer list returns a response with no items at all, because there is no
        // customer to report against.
        if (customerIds.Count == 0)
        {
            return response;
        }

        var roleIds = IdsHelper.Normalize(request?.TargetIds);
        if (roleIds.Count == 0)
        {
            // Without roles every requested customer gets a failure item, so the caller still sees
            // a result per id.
            AddResults(response, customerIds, false, "RoleIds is empty.");
            return response;
        }

        // Unknown role ids are silently dropped here. The request fails as a whole only when none
        // of the given ids matches a role.
        var validRoleIds = _customerRoleRepository.Table.Where(r => roleIds.Contains(r.Id)).Select(r => r.Id).ToList().ToHashSet();
        if (validRoleIds.Count == 0)
        {
            AddResults(response, customerIds, false, "No valid roles found for provided RoleIds.");
            return response;
        }

        var foundCustomersIds = _customerRepository.Table.Where(c => customerIds.Contains(c.Id)).Select(c => c.Id).ToList().ToHashSet();
        // Items for missing customers are added before any item for a found customer, so they come
        // first in the response.
        IdsHelper.AddMissingIds(customerIds, foundCustomersIds, missingId => response.Items.Add(Build(missingId, false, "Customer not found.")));

        if (foundCustomersIds.Count == 0)
        {
            return response;
        }

        // Only the existing pairs among found customers and valid roles are loaded, which is
        // enough to skip roles a customer already has.
        var existingMappings = _customerRoleMappingRepository.Table
            .Where(m => foundCustomersIds.Contains(m.CustomerId) && validRoleIds.Contains(m.CustomerRoleId))
            .Select(m => new { m.CustomerId, m.CustomerRoleId })
            .ToList();

        var existingPairs = existingMappings.Select(x => (x.CustomerId, x.CustomerRoleId))
            .ToHashSet();

        var mappingsToAdd = new List<CustomerCustomerRoleMapping>();
        foreach (var customerId in foundCustomersIds)
        {
            try
            {
                var addedForCustomer = 0;
                foreach (var roleId in validRoleIds)
                {
                    var pair = (customerId, roleId);
                    if (existingPairs.Contains(pair))
                    {
                        continue;
                    }

                    mappingsToAdd.Add(new CustomerCustomerRoleMapping
                    {
                        CustomerId = customerId,
                        CustomerRoleId = roleId,
                    });
                    // Recording the pair keeps the set in step with the mappings queued for
                    // insertion.
                    existingPairs.Add(pair);
                    addedForCustomer++;
                }

                // A customer who already had every role still counts as a success, with
                // AffectedCount 0.
                response.Items.Add(Build(
                    customerId,
                    true,
                    addedForCustomer > 0 ? "Roles added." : "No new roles to add (already assigned).",
                    addedForCustomer));
            }
            catch (Exception ex)
            {
                response.Items.Add(Build(customerId, false, ex.Message));
            }
        }

        // The insert runs only after all success items are recorded. If it throws, the exception
        // leaves the method and no response is returned.
        if (mappingsToAdd.Count > 0)
        {
            await _customerRoleMappingRepository.InsertAsync(mappingsToAdd);
        }

        return response;
    }

    public async Task<CustomerBulkOperationResponseDto> RemoveRolesFromCustomersAsync(CustomerBulkOperationRequestDto request)
    {
        var response = new CustomerBulkOperationResponseDto();

        var customerIds = IdsHelper.Normalize(request?.CustomerIds);
        if (customerIds.Count == 0)
        {
            return response;
        }

        var roleIds = IdsHelper.Normalize(request?.TargetIds);
        if (roleIds.Count == 0)
        {
            AddResults(response, customerIds, false, "RoleIds is empty.");
            return response;
        }

        // Unlike adding, removal does not check role ids against the role table. An unknown id
        // simply matches no mapping.
        var foundIds = _customerRepository.Table.Where(c => customerIds.Contains(c.Id)).Select(c => c.Id).ToList().ToHashSet();
        IdsHelper.AddMissingIds(customerIds, foundIds, missingId => response.Items.Add(Build(missingId, false, "Customer not found.")));

        if (foundIds.Count == 0)
        {
            return response;
        }

        var mappingsToRemove = _customerRoleMappingRepository.Table
            .Where(m => foundIds.Contains(m.CustomerId) && roleIds.Contains(m.CustomerRoleId))
            .ToList();

        // Counts are taken from the loaded list before deletion, so they reflect the rows passed
        // to DeleteAsync.
        var removedCountByCustomer = mappingsToRemove
            .GroupBy(m => m.CustomerId)
            .ToDictionary(g => g.Key, g => g.Count());

        if (mappingsToRemove.Count > 0)
        {
            await _customerRoleMappingRepository.DeleteAsync(mappingsToRemove);
        }

        // Every found customer is reported as successful, even when nothing matched, in which case
        // the count is 0.
        foreach (var customerId in foundIds)
        {
            var removedCount = removedCountByCustomer.TryGetValue(customerId, out var count) ? count : 0;
            response.Items.Add(Build(
                customerId,
                true,
                removedCount > 0 ? "Roles removed." : "No matching roles found to remove.",
                removedCount));
        }

        return response;
    }

    /// <summary>
    /// Gives every listed customer the same outcome. It is used for request-wide failures such as
    /// an empty or entirely invalid role list.
    /// </summary>
    private static void AddResults(CustomerBulkOperationResponseDto response,
        IEnumerable<int> customerIds,
        bool isSuccess,
        string message,
        int affectedCount = 0)
    {
        foreach (var customerId in customerIds)
        {
            response.Items.Add(Build(customerId, isSuccess, message, affectedCount));
        }
    }

    /// <summary>
    /// Creates one result item. The affected count defaults to 0 for failures and for outcomes
    /// where nothing changed.
    /// </summary>
    private static CustomerBulkOperationItemResultDto Build(int customerId, bool isSuccess, string message, int affectedCount = 0)
    {
        return new CustomerBulkOperationItemResultDto
        {
            CustomerId = customerId,
            IsSuccess = isSuccess,
            Message = message,
            AffectedCount = affectedCount,
        };
    }
}
