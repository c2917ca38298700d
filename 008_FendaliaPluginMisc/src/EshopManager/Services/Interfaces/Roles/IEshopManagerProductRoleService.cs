/*
 * Contract for adding or removing roles on several products at once, with both directions using
 * the product bulk-operation DTOs.
 */
using System.Threading.Tasks;
using Fendalia.Plugin.Misc.EshopManager.Api.DTOs.Products;

namespace Fendalia.Plugin.Misc.EshopManager.Services.Interfaces.Roles;

public interface IEshopManagerProductRoleService
{
    Task<ProductBulkOperationResponseDto> AddRolesToProductsAsync(ProductBulkOperationRequestDto request);
    Task<ProductBulkOperationResponseDto> RemoveRolesFromProductsAsync(ProductBulkOperationRequestDto request);
}
