/*
 * Maps the fixed path Plugins/Misc.ZboziCzXMLFeed/Feed to FeedGeneratorController.Feed. The feed
 * therefore has one stable address with no route parameters.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Routing;
using Nop.Web.Framework.Mvc.Routing;

namespace Fendalia.Plugin.Misc.ZboziCzXMLFeed.Infrastructure;

public class RouteProvider : IRouteProvider
{
    public void RegisterRoutes(IEndpointRouteBuilder endpointRouteBuilder)
    {
        endpointRouteBuilder.MapControllerRoute(
            pattern: "Plugins/Misc.ZboziCzXMLFeed/Feed",
            defaults: new { controller = "FeedGenerator", action = "Feed" },
            name: "Plugin.Misc.ZboziCzXMLFeed.Feed");
    }

    public int Priority => 0;
}
