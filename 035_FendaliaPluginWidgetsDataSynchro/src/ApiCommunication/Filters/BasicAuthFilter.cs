/*
 * Checks HTTP Basic credentials on each request before the action runs, comparing them with a
 * username and password read from configuration when the filter is built. A missing, malformed or
 * non-matching header sets a 401 result, which stops the pipeline. A matching header leaves Result
 * unset, so the action proceeds.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Configuration;
using System;
using System.Text;

namespace Fendalia.Plugin.Widgets.DataSynchronization.ApiCommunication.Filters
{
    public class BasicAuthFilter : IAuthorizationFilter
    {
        private readonly string _username;
        private readonly string _password;

        public BasicAuthFilter(IConfiguration configuration)
        {
            // The built-in account is used when none is configured.
            _username = configuration["BasicAuth:Username"] ?? "API_USERNAME_PLACEHOLDER";
            _password = configuration["BasicAuth:Password"] ?? "API_PASSWORD_PLACEHOLDER";
        }

        public void OnAuthorization(AuthorizationFilterContext context)
        {
            var authHeader = context.HttpContext.Request.Headers["Authorization"].ToString();

            // The scheme must be the exact, case-sensitive prefix Basic followed by one space.
            if (string.IsNullOrEmpty(authHeader) || !authHeader.StartsWith("Basic "))
            {
                context.Result = new UnauthorizedResult();
                return;
            }

            var encodedCredentials = authHeader.Substring("Basic ".Length).Trim();
            string decodedCredentials;
            try
            {
                decodedCredentials = Encoding.UTF8.GetString(Convert.FromBase64String(encodedCredentials));
            }
            catch (FormatException)
            {
                context.Result = new UnauthorizedResult();
                return;
            }
            // The decoded text must split on colons into exactly two parts, user then password. A
            // value with no colon, or with more than one, gives a different count and is refused.
            var credentials = decodedCredentials.Split(':');

            if (credentials.Length != 2 || credentials[0] != _username || credentials[1] != _password)
            {
                context.Result = new UnauthorizedResult();
                return;
            }
        }
    }
}
