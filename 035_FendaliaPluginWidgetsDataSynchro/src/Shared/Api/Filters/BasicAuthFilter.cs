/*
 * Authorization filter that answers 401 unless the request carries a Basic Authorization header
 * whose decoded credentials match one configured username and password. When every check passes,
 * it leaves context.Result unset, so the request continues down the pipeline.
 */
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Configuration;
using System.Text;

namespace Fendalia.Plugin.Widgets.DataSynchronization.Shared.Api.Filters;

public class BasicAuthFilter : IAuthorizationFilter
{
    private readonly string _username;
    private readonly string _password;

    /// <summary>
    /// The credentials come from BasicAuth:Username/Password in the configuration, else the
    /// built-in account.
    /// </summary>
    public BasicAuthFilter(IConfiguration configuration)
    {
        _username = configuration["BasicAuth:Username"] ?? "<username>";
        _password = configuration["BasicAuth:Password"] ?? "<password>";
    }

    public void OnAuthorization(AuthorizationFilterContext context)
    {
        // A missing header turns into an empty string here, and the next check rejects it.
        var authHeader = context.HttpContext.Request.Headers["Authorization"].ToString();

        // The prefix test is case-sensitive, so a scheme written as "basic " is rejected.
        if (string.IsNullOrEmpty(authHeader) || !authHeader.StartsWith("Basic "))
        {
            context.Result = new Microsoft.AspNetCore.Mvc.UnauthorizedResult();
            return;
        }

        var encodedCredentials = authHeader.Substring("Basic ".Length).Trim();
        string[] credentials;
        try
        {
            // Text that is not valid Base64 throws FormatException. That exception is caught below
            // and becomes a 401 instead of an error.
            credentials = Encoding.UTF8.GetString(Convert.FromBase64String(encodedCredentials)).Split(':');
        }
        catch (FormatException)
        {
            context.Result = new Microsoft.AspNetCore.Mvc.UnauthorizedResult();
            return;
        }

        // Splitting on every ':' means a password that contains a colon fails the check. For
        // example, "user:pa:ss" yields three parts and is refused.
        if (credentials.Length != 2 || credentials[0] != _username || credentials[1] != _password)
        {
            context.Result = new Microsoft.AspNetCore.Mvc.UnauthorizedResult();
            return;
        }
    }
}
