using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Routing;
using Nop.Web.Framework.Mvc.Routing;

namespace Fendalia.Plugin.Misc.XMLFeeds.Infrastructure;

/// <summary>
/// Route provider for XML feed generation
/// </summary>
public class RouteProvider : IRouteProvider
{
    /// <summary>
    /// Register routes
    /// </summary>
    /// <param name="endpointRouteBuilder">Route builder</param>
    public void RegisterRoutes(IEndpointRouteBuilder endpointRouteBuilder)
    {
        // The catch-all "{*path}" passes everything after "feed/", slashes included, to the action
        // as one string.
        endpointRouteBuilder.MapControllerRoute(
            "Plugin.Misc.XMLFeeds.Feed",
            "feed/{*path}",
            new { controller = "GeneralFeed", action = "Feed" });
    }

    /// <summary>
    /// Gets a priority of route provider
    /// </summary>
    public int Priority => 0;
}
