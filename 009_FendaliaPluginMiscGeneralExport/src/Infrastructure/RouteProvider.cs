/*
 * Maps the feed to an address taken from the plugin settings. Routes are registered through the
 * engine, so the store context and setting service are resolved from the engine rather than
 * injected. The settings are loaded for the active store scope. The address, with leading slashes
 * removed, or "GeneralExport/Feed" when blank, becomes a route to GeneralFeedController.Feed.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Routing;
using Nop.Core.Infrastructure;
using Nop.Services.Configuration;
using Nop.Web.Framework.Mvc.Routing;

namespace Fendalia.Plugin.Misc.GeneralExport.Infrastructure
{
    public class RouteProvider : IRouteProvider
    {
        public void RegisterRoutes(IEndpointRouteBuilder endpointRouteBuilder)
        {
            var storeContext = EngineContext.Current.Resolve<global::Nop.Core.IStoreContext>();
            var settingService = EngineContext.Current.Resolve<ISettingService>();

            // The settings are read once while the routes are registered. A later change to the
            // address does not change this mapping until registration runs again.
            var storeScope = storeContext.GetActiveStoreScopeConfigurationAsync().Result;
            var pluginSettings = settingService.LoadSettingAsync<GeneralExportSettings>(storeScope).Result;

            // Determine the address based on the settings
            var customAddress = string.IsNullOrWhiteSpace(pluginSettings.FeedAddress)
                ? "GeneralExport/Feed"
                : pluginSettings.FeedAddress.TrimStart('/');

            // The address is used as the route template itself; for example "/api/export" maps
            // "api/export" to the feed.
            endpointRouteBuilder.MapControllerRoute(
                "Plugin.Misc.GeneralExport.DynamicFeed",
                customAddress,
                new { controller = "GeneralFeed", action = "Feed" }
            );
        }

        public int Priority => 0;
    }
}
