/*
 * MVC authorization filter for Basic authentication. It decodes the header and compares the name
 * and password with values read once from configuration. Any mismatch sets a 401 result.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Configuration;
using System;
using System.Text;

namespace Fendalia.Plugin.Misc.S5SynchroCore.Filters
{

	/// <summary>
	/// Rejects calls unless the Authorization header carries Basic credentials matching the configured
	/// username and password (the built-in account when none is configured).
	/// </summary>
	public class BasicAuthFilter : IAuthorizationFilter
	{
		private readonly string _username;
		private readonly string _password;

		public BasicAuthFilter(IConfiguration configuration)
		{
			_username = configuration["BasicAuth:Username"] ?? "YOUR_USERNAME";
			_password = configuration["BasicAuth:Password"] ?? "YOUR_PASSWORD";
		}

		public void OnAuthorization(AuthorizationFilterContext context)
		{
			string authHeader = context.HttpContext.Request.Headers["Authorization"].ToString();
			// The prefix check is case-sensitive and requires the trailing space.
			if (string.IsNullOrEmpty(authHeader) || !authHeader.StartsWith("Basic "))
			{
				context.Result = new UnauthorizedResult();
				return;
			}

			string encodedUsernamePassword = authHeader.Substring("Basic ".Length).Trim();
			string decodedUsernamePassword;
			try
			{
				// Malformed base64 throws FormatException, which is turned into a 401 rather than
				// a server error.
				decodedUsernamePassword = Encoding.UTF8.GetString(Convert.FromBase64String(encodedUsernamePassword));
			}
			catch (FormatException)
			{
				context.Result = new UnauthorizedResult();
				return;
			}
			// Exactly one colon is allowed: "user:pa:ss" splits into three parts and is rejected.
			string[] usernamePasswordArray = decodedUsernamePassword.Split(':');

			// The comparison is ordinal and case-sensitive; leaving context.Result unset lets the
			// request continue.
			if (usernamePasswordArray.Length != 2 || usernamePasswordArray[0] != _username || usernamePasswordArray[1] != _password)
			{
				context.Result = new UnauthorizedResult();
				return;
			}
		}
	}
}
