/*
 * Serves product endpoints under the EshopManager route, forwarding each body to a service and
 * returning its result with 200. Product listing and editing use IEshopManagerProductService, and
 * role links use IEshopManagerProductRoleService. Category links reuse
 * IEshopManagerCategoryService with the shared product bulk-operation DTOs, so all four bulk
 * actions take and return the same request and response types.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Fendalia.Plugin.Misc.EshopManager.Api.DTOs.Products;
using Fendalia.Plugin.Misc.EshopManager.Api.DTOs.Shared;
using Fendalia.Plugin.Misc.EshopManager.Api.Filters;
using Fendalia.Plugin.Misc.EshopManager.Services.Interfaces.Categories;
using Fendalia.Plugin.Misc.EshopManager.Services.Interfaces.Products;
using Fendalia.Plugin.Misc.EshopManager.Services.Interfaces.Roles;
using Microsoft.AspNetCore.Mvc;

namespace Fendalia.Plugin.Misc.EshopManager.Api.Controllers;

/// <summary>
/// ApiController gives automatic 400 responses for invalid bodies, and the type filter applies
/// BasicAuthenticationFilter, built from dependency injection, to every action.
/// </summary>
[ApiController]
[TypeFilter(typeof(BasicAuthenticationFilter))]
[Route("EshopManager")]
public class EshopManagerProductController : ControllerBase
{
    private readonly IEshopManagerProductService _productService;
    private readonly IEshopManagerProductRoleService _productRoleService;
    private readonly IEshopManagerCategoryService _categoryService;

    public EshopManagerProductController(IEshopManagerProductService productService,
        IEshopManagerProductRoleService productRoleService,
        IEshopManagerCategoryService categoryService)
    {
        _productService = productService;
        _productRoleService = productRoleService;
        _categoryService = categoryService;
    }
    
    [HttpGet("getallproducts")]
    public async Task<ActionResult<List<ProductResponseModel>>> GetAllProducts()
    {
        var products = await _productService.GetProductsAsync();
        return Ok(products);
    }
    
    /// <summary>
    /// Returns 200 even when the ResultModel reports failure, so callers must read the result body.
    /// </summary>
    [HttpPost("UpdateProduct")]
    public async Task<ActionResult<ResultModel>> UpdateProduct([FromBody]ProductEditRequestModel request)
    {
        var result = await _productService.UpdateProductAsync(request);
        return Ok(result);
    }
    
    #region Roles

    /// <summary>
    /// The route reads products-to-roles, but the call adds roles to products; clients reach it
    /// only through this path.
    /// </summary>
    [HttpPost("AssignProductsToRoles")]
    public async Task<ActionResult<ProductBulkOperationResponseDto>> AssignProductsToRoles([FromBody]ProductBulkOperationRequestDto request)
    {
        var result = await _productRoleService.AddRolesToProductsAsync(request);
        return Ok(result);
    }
    
    [HttpPost("RemoveRolesFromProducts")]
    public async Task<ActionResult<ProductBulkOperationResponseDto>> RemoveRolesFromProducts([FromBody]ProductBulkOperationRequestDto request)
    {
        var result = await _productRoleService.RemoveRolesFromProductsAsync(request);
        return Ok(result);
    }

    #endregion
    
    #region Categories

    [HttpPost("AssignProductsToCategories")]
    public async Task<ActionResult<ProductBulkOperationResponseDto>> AssignProductsToCategories([FromBody] ProductBulkOperationRequestDto request)
    {
        var result = await _categoryService.AddCategoriesToProductsAsync(request);
        return Ok(result);
    }
    
    /// <summary>
    /// The URL comes from the attribute, so clients call RemoveCategoriesFromProducts even though
    /// the method is named the other way round. Renaming the method does not change the endpoint.
    /// </summary>
    [HttpPost("RemoveCategoriesFromProducts")]
    public async Task<ActionResult<ProductBulkOperationResponseDto>> RemoveProductsFromCategories([FromBody] ProductBulkOperationRequestDto request)
    {
        var result = await _categoryService.RemoveCategoriesFromProductsAsync(request);
        return Ok(result);
    }

    #endregion
}
