/*
 * Contract for listing products and applying a product edit request, reporting the outcome as a
 * shared ResultModel.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Fendalia.Plugin.Misc.EshopManager.Api.DTOs.Products;
using Fendalia.Plugin.Misc.EshopManager.Api.DTOs.Shared;

namespace Fendalia.Plugin.Misc.EshopManager.Services.Interfaces.Products;

public interface IEshopManagerProductService
{
    Task<List<ProductResponseModel>> GetProductsAsync();
    Task<ResultModel> UpdateProductAsync(ProductEditRequestModel request);
}
