/*
 * Contract for adding or removing roles across several categories in one call, with each direction
 * taking and returning the category bulk-operation DTOs.
 */
using System.Threading.Tasks;
using Fendalia.Plugin.Misc.EshopManager.Api.DTOs.Categories;
using Fendalia.Plugin.Misc.EshopManager.Api.DTOs.Products;

namespace Fendalia.Plugin.Misc.EshopManager.Services.Interfaces.Roles;

public interface IEshopManagerCategoryRoleService
{
    Task<CategoryBulkOperationResponseDto> AddRolesToCategoriesAsync(CategoryBulkOperationRequestDto request);
    Task<CategoryBulkOperationResponseDto> RemoveRolesFromCategoriesAsync(CategoryBulkOperationRequestDto request);
}
