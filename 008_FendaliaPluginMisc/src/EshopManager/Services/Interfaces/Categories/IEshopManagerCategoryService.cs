/*
 * Contract behind the category controller and the product controller's category actions. It lists,
 * creates, updates and bulk-deletes categories, and it adds or removes category links on products
 * using the product bulk-operation request and response DTOs rather than category-specific ones.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Fendalia.Plugin.Misc.EshopManager.Api.DTOs.Categories;
using Fendalia.Plugin.Misc.EshopManager.Api.DTOs.Products;
using Fendalia.Plugin.Misc.EshopManager.Api.DTOs.Shared;

namespace Fendalia.Plugin.Misc.EshopManager.Services.Interfaces.Categories;

public interface IEshopManagerCategoryService
{
    Task<List<CategoryResponseModel>> GetCategoriesAsync();
    Task<ResultModel> CreateCategoryAsync(CreateCategoryRequestModel model);
    Task<BulkDeleteCategoriesResponseModel> BulkDeleteCategoriesAsync(BulkDeleteCategoriesRequestModel request);
    Task<ProductBulkOperationResponseDto> AddCategoriesToProductsAsync(ProductBulkOperationRequestDto request);
    Task<ProductBulkOperationResponseDto> RemoveCategoriesFromProductsAsync(ProductBulkOperationRequestDto request);
    Task<ResultModel> UpdateCategoryAsync(CategoryEditRequestModel request);
}
