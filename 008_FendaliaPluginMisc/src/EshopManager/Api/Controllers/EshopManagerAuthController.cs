/*
 * Exposes a GET ping and a POST login under the EshopManager route, both answering with a
 * ResultModel built by the private factories at the end of the class. Login answers 400 for a
 * missing body or blank fields and checks the rest against the nopCommerce customer store. Any
 * non-successful result becomes a 401 with a message from LoginErrorMessageHelper; success gives
 * 200.
 */
using Fendalia.Plugin.Misc.EshopManager.Api.DTOs.Shared;
using Fendalia.Plugin.Misc.EshopManager.Infrastructure;
using Fendalia.Plugin.Misc.EshopManager.Services.Helpers;
using Fendalia.Plugin.Misc.EshopManager.Api.Filters;
using Fendalia.Plugin.Misc.EshopManagerApi.DTOs.Customers;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Nop.Services.Customers;

namespace Fendalia.Plugin.Misc.EshopManager.Api.Controllers;

/// <summary>
/// Anonymní endpointy EshopManageru – pouze pro test spojení a ověření přihlašovacích údajů.
/// Všechny operace pracují přes standardní Nop služby (CustomerRegistrationService).
/// </summary>
[ApiController]
[Route("EshopManager")]
public class EshopManagerAuthController : ControllerBase
{
    private readonly ICustomerRegistrationService _customerRegistrationService;
    public EshopManagerAuthController(ICustomerRegistrationService customerRegistrationService)
    {
        _customerRegistrationService = customerRegistrationService;
    }

    /// <summary>
    /// Test spojení – vrací úspěšný výsledek.
    /// </summary>
    [HttpGet("ping")]
    public ActionResult<ResultModel> Ping()
    {
        // The inner call binds to the private static Ok(string) and yields a ResultModel, because
        // an applicable derived-class method hides the base overloads. The outer call cannot take
        // a ResultModel there, so it falls to ControllerBase.Ok(object), which wraps the model in
        // a 200.
        return Ok(Ok(EshopManagerDefaults.ApiInfo_PingOk));
    }

    /// <summary>
    /// Login – pouze pro ověření přihlašovacích údajů.
    /// </summary>
    [HttpPost("login")]
    [IgnoreAntiforgeryToken]
    public async Task<ActionResult<ResultModel>> Login([FromBody] LoginModel model)
    {
        if (model == null || string.IsNullOrWhiteSpace(model.Login) || string.IsNullOrWhiteSpace(model.Password))
            return BadRequest(Fail(EshopManagerDefaults.LoginWarning_MissingCredentials));

        // Only the login is trimmed; the password is passed exactly as sent, so surrounding spaces
        // count as part of it.
        var result = await _customerRegistrationService.ValidateCustomerAsync(model.Login.Trim(), model.Password);

        if (result != global::Nop.Core.Domain.Customers.CustomerLoginResults.Successful)
            return Unauthorized(Fail(LoginErrorMessageHelper.GetLoginErrorMessage(result)));

        return Ok(Ok(EshopManagerDefaults.LoginInfo_LoginSuccesful));
    }

    private static ResultModel Fail(string message) => new()
    {
        IsSuccess = false,
        Message = message
    };

    private static ResultModel Ok(string message) => new()
    {
        IsSuccess = true,
        Message = message
    };
}
