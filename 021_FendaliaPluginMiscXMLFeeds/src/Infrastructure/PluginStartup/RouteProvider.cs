using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Routing;
using Nop.Web.Framework.Mvc.Routing;

namespace Fendalia.Plugin.Misc.XMLFeeds.Infrastructure.PluginStartup;

/// <summary>
/// Represents plugin route provider
/// </summary>
public class RouteProvider : IRouteProvider
{
    /// <summary>
    /// Register routes
    /// </summary>
    /// <param name="endpointRouteBuilder">Route builder</param>
    public void RegisterRoutes(IEndpointRouteBuilder endpointRouteBuilder)
    {
        // The catch-all "{*path}" sends every address under "feed/", including nested segments and
        // slashes, to GeneralFeed.Feed, which receives the remainder as the "path" route value.
        endpointRouteBuilder.MapControllerRoute(
            "Plugin.Misc.XMLFeeds.Feed",
            "feed/{*path}",
            new { controller = "GeneralFeed", action = "Feed" }
        );
    }

    /// <summary>
    /// Gets a priority of route provider
    /// </summary>
    public int Priority => 0;
}
