/*
 * Runs before an action and lets it proceed only for a login and password that the nopCommerce
 * registration service accepts. Credentials come first from an HTTP Basic Authorization header,
 * then the X-EM-Login and X-EM-Password headers, then a LoginModel among the bound action
 * arguments. Values still missing stop the request with 400. A failed check stops it with 401 and
 * a message from LoginErrorMessageHelper.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Fendalia.Plugin.Misc.EshopManager.Api.DTOs.Shared;
using Fendalia.Plugin.Misc.EshopManager.Infrastructure;
using Fendalia.Plugin.Misc.EshopManager.Services.Helpers;
using Fendalia.Plugin.Misc.EshopManagerApi.DTOs.Customers;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Nop.Services.Customers;

namespace Fendalia.Plugin.Misc.EshopManager.Api.Filters;

public class BasicAuthenticationFilter : IAsyncActionFilter
{
    private const string HeaderLogin = "X-EM-Login";
    private const string HeaderPassword = "X-EM-Password";

    private readonly Microsoft.AspNetCore.Http.IHttpContextAccessor _httpContextAccessor;
    private readonly ICustomerRegistrationService _customerRegistrationService;

    public BasicAuthenticationFilter(Microsoft.AspNetCore.Http.IHttpContextAccessor httpContextAccessor,
        ICustomerRegistrationService customerRegistrationService)
    {
        _httpContextAccessor = httpContextAccessor;
        _customerRegistrationService = customerRegistrationService;
    }

    public async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
    {
        // Falls back to the executing action's context when the accessor has none, so a request is
        // always available here.
        var httpContext = _httpContextAccessor.HttpContext ?? context.HttpContext;
        var (login, password) = TryReadBasicAuth(httpContext.Request);

        // The custom headers replace both values, not just the blank one. A Basic header with a
        // login but an empty password therefore ends up with whatever the headers hold.
        if (string.IsNullOrWhiteSpace(login) || string.IsNullOrWhiteSpace(password))
        {
            login = httpContext.Request.Headers[HeaderLogin].FirstOrDefault();
            password = httpContext.Request.Headers[HeaderPassword].FirstOrDefault();
        }

        if (string.IsNullOrWhiteSpace(login) || string.IsNullOrWhiteSpace(password))
        {
            // Fills each missing field on its own, so a login from X-EM-Login and a password from
            // a LoginModel argument combine into one pair.
            var (bodyLogin, bodyPassword) = TryReadLoginFromActionArguments(context);

            if (string.IsNullOrWhiteSpace(login))
                login = bodyLogin;

            if (string.IsNullOrWhiteSpace(password))
                password = bodyPassword;
        }

        if (string.IsNullOrWhiteSpace(login) || string.IsNullOrWhiteSpace(password))
        {
            // Setting Result and returning without calling next short-circuits the action.
            context.Result = new BadRequestObjectResult(
                Fail(EshopManagerDefaults.LoginWarning_MissingCredentials));
            return;
        }

        var result = await _customerRegistrationService.ValidateCustomerAsync(login.Trim(), password);
        if (result != global::Nop.Core.Domain.Customers.CustomerLoginResults.Successful)
        {
            context.Result = new UnauthorizedObjectResult(
                Fail(LoginErrorMessageHelper.GetLoginErrorMessage(result)));
            return;
        }

        await next();
    }

    private static (string? login, string? password) TryReadBasicAuth(HttpRequest request)
    {
        if (!request.Headers.TryGetValue("Authorization", out var auth))
            return (null, null);

        var authHeader = auth.FirstOrDefault();
        if (string.IsNullOrWhiteSpace(authHeader))
            return (null, null);

        if (!authHeader.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
            return (null, null);

        var base64 = authHeader["Basic ".Length..].Trim();
        if (string.IsNullOrWhiteSpace(base64))
            return (null, null);

        try
        {
            var bytes = Convert.FromBase64String(base64);
            var decoded = Encoding.UTF8.GetString(bytes);
            // Splits at the first colon, so "user:pa:ss" gives login "user" and password "pa:ss".
            // No colon (-1) or an empty login (0) counts as no credentials.
            var index = decoded.IndexOf(':');
            if (index <= 0)
                return (null, null);

            var login = decoded[..index];
            var password = decoded[(index + 1)..];
            return (login, password);
        }
        catch
        {
            // Invalid Base64 throws above and is treated as absent credentials, so the header and
            // body fallbacks still run.
            return (null, null);
        }
    }

    private static (string? login, string? password) TryReadLoginFromActionArguments(ActionExecutingContext context)
    {
        // Takes the first LoginModel argument whatever its parameter name; actions without one
        // give nulls.
        var model = context.ActionArguments.Values.OfType<LoginModel>().FirstOrDefault();
        if (model == null)
            return (null, null);

        return (model.Login, model.Password);
    }

    private static ResultModel Fail(string message) => new()
    {
        IsSuccess = false,
        Message = message
    };
}
