using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Configuration;
using System.Text;

namespace Fendalia.Plugin.Widgets.DataSynchronization.Shared.Api.Filters;

/// <summary>
/// Rejects a request by setting context.Result; leaving Result unset lets the request through.
/// </summary>
public class BasicAuthFilter : IAuthorizationFilter
{
    private readonly string _username = "<username>";
    private readonly string _password = "<password>";

    /// <summary>
    /// The configuration is accepted but never read, so the credentials come only from the fields.
    /// </summary>
    public BasicAuthFilter(IConfiguration configuration)
    {
    }

    public void OnAuthorization(AuthorizationFilterContext context)
    {
        var authHeader = context.HttpContext.Request.Headers["Authorization"].ToString();

        if (string.IsNullOrEmpty(authHeader) || !authHeader.StartsWith("Basic "))
        {
            context.Result = new Microsoft.AspNetCore.Mvc.UnauthorizedResult();
            return;
        }

        // The "Basic " prefix match is case-sensitive, so a lowercase scheme is rejected.
        var encodedCredentials = authHeader.Substring("Basic ".Length).Trim();
        string[] credentials;
        try
        {
            // Split on every colon, so a password that contains ':' yields more than two parts and
            // is rejected.
            credentials = Encoding.UTF8.GetString(Convert.FromBase64String(encodedCredentials)).Split(':');
        }
        catch (FormatException)
        {
            context.Result = new Microsoft.AspNetCore.Mvc.UnauthorizedResult();
            return;
        }

        if (credentials.Length != 2 || credentials[0] != _username || credentials[1] != _password)
        {
            context.Result = new Microsoft.AspNetCore.Mvc.UnauthorizedResult();
            return;
        }
    }
}
