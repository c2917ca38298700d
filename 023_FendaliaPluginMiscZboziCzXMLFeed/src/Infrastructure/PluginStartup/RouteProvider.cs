/*
 * Maps a catch-all route that sends every request under zbozicz/ to the Feed action of
 * ZboziCzFeedGenerator, with the rest of the URL as path; for zbozicz/products/all, path is
 * products/all.
 */
using Fendalia.Plugin.Misc.ZboziCzXMLFeed.Infrastructure.Settings;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Routing;
using Nop.Core.Infrastructure;
using Nop.Services.Configuration;
using Nop.Web.Framework.Mvc.Routing;

namespace Fendalia.Plugin.Misc.ZboziCzXMLFeed.Infrastructure.PluginStartup;

public class RouteProvider : IRouteProvider
{
    public void RegisterRoutes(IEndpointRouteBuilder endpointRouteBuilder)
    {
        var storeContext = EngineContext.Current.Resolve<global::Nop.Core.IStoreContext>();
        var settingService = EngineContext.Current.Resolve<ISettingService>();
        
        // Settings are read for the active store scope, with a new settings object used when none
        // load; the Result calls wait synchronously because RegisterRoutes returns void.
        int storeScope = storeContext.GetActiveStoreScopeConfigurationAsync().Result;
        var catalogHelperSettings = settingService.LoadSettingAsync<ZboziCzXMLFeedSettings>(storeScope).Result 
                                    ?? new ZboziCzXMLFeedSettings();
        var endpointSetting = catalogHelperSettings.FeedEndpointName;

        if (!string.IsNullOrWhiteSpace(endpointSetting))
        {
            endpointSetting.TrimStart('/');
        }
        endpointRouteBuilder.MapControllerRoute(
            "Plugin.Misc.ZboziCzXMLFeed.DynamicFeed",
            $"zbozicz/{{*path}}",
            new { controller = "ZboziCzFeedGenerator", action = "Feed" }
        );
    }

    public int Priority => 0;
}
