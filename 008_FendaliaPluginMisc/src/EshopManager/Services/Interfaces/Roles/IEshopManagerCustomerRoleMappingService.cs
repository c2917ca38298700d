/*
 * Contract for adding or removing roles on several customers in one request, with both directions
 * sharing the customer bulk-operation DTOs.
 */
using System.Threading.Tasks;
using Fendalia.Plugin.Misc.EshopManagerApi.DTOs.Customers;

namespace Fendalia.Plugin.Misc.EshopManager.Services.Interfaces.Roles;

public interface IEshopManagerCustomerRoleMappingService
{
    Task<CustomerBulkOperationResponseDto> AddRolesToCustomersAsync(CustomerBulkOperationRequestDto request);
    Task<CustomerBulkOperationResponseDto> RemoveRolesFromCustomersAsync(CustomerBulkOperationRequestDto request);
}
