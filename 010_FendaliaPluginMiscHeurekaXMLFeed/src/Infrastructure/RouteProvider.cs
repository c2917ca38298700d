using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Routing;
using Nop.Web.Framework.Mvc.Routing;

namespace Fendalia.Plugin.Misc.HeurekaXMLFeed.Infrastructure;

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
        // Exposes the feed at a fixed path that the portal fetches. Renaming the route or the
        // controller breaks every feed address already registered with the portal.
        endpointRouteBuilder.MapControllerRoute(
            "Plugin.Misc.HeurekaXMLFeed.Feed",
            "Plugins/Misc.HeurekaXMLFeed/Feed",
            new { controller = "HeurekaFeedGenerator", action = "Feed" }
        );
    }

    /// <summary>
    /// Gets a priority of route provider
    /// </summary>
    public int Priority => 0;
}
