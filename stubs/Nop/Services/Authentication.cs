// Stand-in for the shop host's authentication service: signs a customer in and out with the
// program's sign-in cookie.
using System.Security.Claims;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Http;
using Nop.Core.Domain.Customers;

namespace Nop.Services.Authentication;

public static partial class NopAuthenticationDefaults
{
    /// <summary>
    /// The scheme the program's sign-in cookie is registered under.
    /// </summary>
    public static string AuthenticationScheme => CookieAuthenticationDefaults.AuthenticationScheme;
}

public interface IAuthenticationService
{
    Task SignInAsync(Customer customer, bool isPersistent);
    Task SignOutAsync();
}

public partial class CookieAuthenticationService : IAuthenticationService
{
    private readonly IHttpContextAccessor _httpContextAccessor;

    public CookieAuthenticationService(IHttpContextAccessor httpContextAccessor)
    {
        _httpContextAccessor = httpContextAccessor;
    }

    /// <summary>
    /// Issues the sign-in cookie naming the customer by their GUID, as the sign-in page does.
    /// </summary>
    public virtual async Task SignInAsync(Customer customer, bool isPersistent)
    {
        ArgumentNullException.ThrowIfNull(customer);
        var identity = new ClaimsIdentity(new[]
        {
            new Claim(ClaimTypes.NameIdentifier, customer.CustomerGuid.ToString()),
            new Claim(ClaimTypes.Email, customer.Email ?? string.Empty)
        }, NopAuthenticationDefaults.AuthenticationScheme);
        await _httpContextAccessor.HttpContext!.SignInAsync(NopAuthenticationDefaults.AuthenticationScheme,
            new ClaimsPrincipal(identity), new AuthenticationProperties { IsPersistent = isPersistent, IssuedUtc = DateTimeOffset.UtcNow });
    }

    public virtual Task SignOutAsync() =>
        _httpContextAccessor.HttpContext!.SignOutAsync(NopAuthenticationDefaults.AuthenticationScheme);
}
