/*
 * Maps a catch-all conventional route, feed/{*path}, to the Feed action of
 * HeurekaFeedGeneratorController. Before mapping, it loads the plugin settings for the active
 * store scope and normalizes the configured endpoint name.
 */
using Fendalia.Plugin.Misc.HeurekaXMLFeed.Presentation.Controllers;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core;
using Nop.Services.Configuration;
using Nop.Web.Framework.Mvc.Routing;

namespace Fendalia.Plugin.Misc.HeurekaXMLFeed.Infrastructure.PluginStartup;

public class RouteProvider : IRouteProvider
{
    public void RegisterRoutes(IEndpointRouteBuilder endpointRouteBuilder)
    {
        // Services are resolved through the engine's service locator.
        IStoreContext storeContext = global::Nop.Core.Infrastructure.EngineContext.Current.Resolve<IStoreContext>();
        ISettingService settingService = global::Nop.Core.Infrastructure.EngineContext.Current.Resolve<ISettingService>();
        // Route registration is synchronous, so the store scope and settings are read by blocking
        // on Result.
        var storeId = storeContext.GetActiveStoreScopeConfigurationAsync().Result;
        // Default settings are used when loading returns null, so endpointName is read from a
        // non-null object.
        var settings = settingService.LoadSettingAsync<HeurekaXMLFeedSettings>(storeId).Result ?? new HeurekaXMLFeedSettings();
        
        var endpointName = settings.FeedEndpointName;

        if (!string.IsNullOrWhiteSpace(endpointName))
        {
            // TrimStart removes every leading slash, so "/products/all" becomes "products/all".
            endpointName = endpointName.TrimStart('/');
        }

        endpointRouteBuilder.MapControllerRoute(
            name: "Plugin.Misc.HeurekaXMLFeed.DynamicFeed",
            pattern: $"feed/{{*path}}",
            defaults: new { controller = "HeurekaFeedGenerator", action = "Feed" });
    }

    /// <summary>
    /// Priority is never assigned, so it stays 0.
    /// </summary>
    public int Priority { get; }
}
