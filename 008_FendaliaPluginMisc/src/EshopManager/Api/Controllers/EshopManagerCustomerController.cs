/*
 * Serves customer and customer-role endpoints under the EshopManager route, passing each bound
 * body straight to one of three injected services. Customer listing and editing go to
 * IEshopManagerCustomerService, and role listing, creation and bulk deletion go to
 * IEshopManagerRoleService. Assigning roles to customers or removing them goes to
 * IEshopManagerCustomerRoleMappingService. Only CreateRole maps the service outcome onto the HTTP
 * status; every other action answers 200.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Fendalia.Plugin.Misc.EshopManager.Api.DTOs.Roles;
using Fendalia.Plugin.Misc.EshopManager.Api.DTOs.Shared;
using Fendalia.Plugin.Misc.EshopManager.Api.Filters;
using Fendalia.Plugin.Misc.EshopManager.Services.Interfaces.Customers;
using Fendalia.Plugin.Misc.EshopManager.Services.Interfaces.Roles;
using Fendalia.Plugin.Misc.EshopManagerApi.DTOs.Customers;
using Microsoft.AspNetCore.Mvc;
using CustomerEditRequestModel = Fendalia.Plugin.Misc.EshopManager.Api.DTOs.Customers.CustomerEditRequestModel;

namespace Fendalia.Plugin.Misc.EshopManager.Api.Controllers;

/// <summary>
/// Uses the same validation and authentication setup as the other EshopManager controllers:
/// ApiController rejects invalid bodies with 400, and the type filter is resolved through
/// dependency injection for every action.
/// </summary>
[ApiController]
[TypeFilter(typeof(BasicAuthenticationFilter))]
[Route("EshopManager")]
public class EshopManagerCustomerController : ControllerBase
{
    private readonly IEshopManagerRoleService _roleService;
    private readonly IEshopManagerCustomerRoleMappingService _customerRoleMappingService;
    private readonly IEshopManagerCustomerService _customerService;

    public EshopManagerCustomerController(IEshopManagerRoleService roleService,
        IEshopManagerCustomerRoleMappingService customerRoleMappingService,
        IEshopManagerCustomerService customerService)
    {
        _roleService = roleService;
        _customerRoleMappingService = customerRoleMappingService;
        _customerService = customerService;
    }

    [HttpGet("GetAllUsers")]
    public async Task<ActionResult<List<CustomerResponseModel>>> GetAllUsers()
    {
        var list = await _customerService.GetCustomersAsync();
        return Ok(list);
    }

    [HttpPost("UpdateUser")]
    public async Task<ActionResult<ResultModel>> UpdateUser([FromBody] CustomerEditRequestModel request)
    {
        var result = await _customerService.UpdateCustomerAsync(request);
        return Ok(result);
    }

    [HttpGet("GetAllRoles")]
    public async Task<ActionResult<List<RoleResponseModel>>> GetAllRoles()
    {
        var list = await _roleService.GetAllRolesAsync();
        return Ok(list);
    }

    /// <summary>
    /// A result with IsSuccess false is returned as 400 with the same object as the body, so the
    /// client sees the service's answer either way.
    /// </summary>
    [HttpPost("CreateRole")]
    public async Task<ActionResult<CreateRoleRequestModel>> CreateRole([FromBody] CreateRoleRequestModel roleRequest)
    {
        var roleResult = await _roleService.CreateNewCustomerRole(roleRequest);

        if (roleResult.IsSuccess)
        {
            return Ok(roleResult);
        }

        return BadRequest(roleResult);
    }
    
    [HttpPost("DeleteRoles")]
    public async Task<ActionResult<BulkDeleteCustomerRolesResponseModel>> DeleteRoles([FromBody] BulkDeleteCustomerRolesRequestModel request)
    {
        var result = await _roleService.BulkDeleteCustomerRolesAsync(request);
        return Ok(result);
    }
    
    [HttpPost("AssignRolesToCustomers")]
    public async Task<ActionResult<CustomerBulkOperationResponseDto>> AssignRolesToCustomers([FromBody] CustomerBulkOperationRequestDto request)
    {
        var result = await _customerRoleMappingService.AddRolesToCustomersAsync(request);
        return Ok(result);
    }
    
    [HttpPost("RemoveRolesFromCustomers")]
    public async Task<ActionResult<CustomerBulkOperationResponseDto>> RemoveRolesFromCustomers([FromBody] CustomerBulkOperationRequestDto request)
    {
        var result = await _customerRoleMappingService.RemoveRolesFromCustomersAsync(request);
        return Ok(result);
    }
}
