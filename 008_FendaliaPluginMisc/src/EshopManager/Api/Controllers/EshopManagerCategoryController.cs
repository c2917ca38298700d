/*
 * Exposes category endpoints under the EshopManager route. Each endpoint forwards the bound
 * request body to a category or category-role service and wraps the result in 200 OK. Reads,
 * creation, updates and bulk deletion go to IEshopManagerCategoryService, while role assignment
 * and removal go to IEshopManagerCategoryRoleService. The controller holds no state beyond these
 * two injected services.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Fendalia.Plugin.Misc.EshopManager.Api.DTOs.Categories;
using Fendalia.Plugin.Misc.EshopManager.Api.DTOs.Shared;
using Fendalia.Plugin.Misc.EshopManager.Api.Filters;
using Fendalia.Plugin.Misc.EshopManager.Services.Interfaces.Categories;
using Fendalia.Plugin.Misc.EshopManager.Services.Interfaces.Roles;
using Microsoft.AspNetCore.Mvc;

namespace Fendalia.Plugin.Misc.EshopManager.Api.Controllers;

/// <summary>
/// ApiController makes ASP.NET Core answer 400 before an action runs when the body fails model
/// validation. TypeFilter builds BasicAuthenticationFilter per request from dependency injection,
/// so it applies to every action here.
/// </summary>
[ApiController]
[TypeFilter(typeof(BasicAuthenticationFilter))]
[Route("EshopManager")]
public class EshopManagerCategoryController : ControllerBase
{
    private readonly IEshopManagerCategoryService _categoryService;
    private readonly IEshopManagerCategoryRoleService _categoryRoleService;

    public EshopManagerCategoryController(IEshopManagerCategoryService categoryService,
        IEshopManagerCategoryRoleService categoryRoleService)
    {
        _categoryService = categoryService;
        _categoryRoleService = categoryRoleService;
    }
    
    [HttpGet("getallcategories")]
    public async Task<ActionResult<List<CategoryResponseModel>>> GetAllCategories()
    {
        var categories = await _categoryService.GetCategoriesAsync();
        return Ok(categories);
    }
    
    /// <summary>
    /// Returns 200 whatever the ResultModel says, so callers must inspect the result rather than
    /// the status code.
    /// </summary>
    [HttpPost("createcategory")]
    public async Task<ActionResult<ResultModel>> CreateCategory([FromBody] CreateCategoryRequestModel request)
    {
        var result = await _categoryService.CreateCategoryAsync(request);
        return Ok(result);
    }
    
    [HttpPost("updatecategory")]
    public async Task<ActionResult<ResultModel>> UpdateCategory([FromBody] CategoryEditRequestModel request)
    {
        var result = await _categoryService.UpdateCategoryAsync(request);
        return Ok(result);
    }
    
    [HttpPost("deletecategories")]
    public async Task<ActionResult<BulkDeleteCategoriesResponseModel>> BulkDeleteCategories([FromBody] BulkDeleteCategoriesRequestModel request)
    {
        var result = await _categoryService.BulkDeleteCategoriesAsync(request);
        return Ok(result);
    }
    
    /// <summary>
    /// Route templates are matched case-insensitively, so the mixed casing here and in the
    /// lowercase routes above does not change how URLs resolve.
    /// </summary>
    [HttpPost("AssignRolesToCategories")]
    public async Task<ActionResult<CategoryBulkOperationResponseDto>> AssignRolesToCategories([FromBody] CategoryBulkOperationRequestDto request)
    {
        var result = await _categoryRoleService.AddRolesToCategoriesAsync(request);
        return Ok(result);
    }
    
    [HttpPost("RemoveRolesFromCategories")]
    public async Task<ActionResult<CategoryBulkOperationResponseDto>> RemoveRolesFromCategories([FromBody] CategoryBulkOperationRequestDto request)
    {
        var result = await _categoryRoleService.RemoveRolesFromCategoriesAsync(request);
        return Ok(result);
    }
}
