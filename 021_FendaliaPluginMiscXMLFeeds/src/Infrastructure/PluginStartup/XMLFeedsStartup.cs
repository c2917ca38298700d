/*
 * Registers the plugin's three services as scoped, so each HTTP request gets its own instances,
 * which the feed and admin controllers receive through their constructors. Configure adds no
 * middleware, and Order 1 sets when this startup runs relative to the others.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Mvc.Authorization;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Infrastructure;
using Fendalia.Plugin.Misc.XMLFeeds.Services.Interfaces;

namespace Fendalia.Plugin.Misc.XMLFeeds.Infrastructure.PluginStartup;

internal class XMLFeedsStartup : INopStartup
{
    /// <summary>
    /// Adds services required for the plugin
    /// </summary>
    public void ConfigureServices(IServiceCollection services, IConfiguration configuration)
    {
        services.AddScoped<Services.Interfaces.IGeneralFeedService, Services.Implementations.GeneralFeedService>();
        services.AddScoped<IGeneralFeedRoutingService, Services.Implementations.GeneralFeedRoutingService>();
        services.AddScoped<IXmlFeedsAdminService, Services.Implementations.XmlFeedsAdminService>();

    }

    public void Configure(IApplicationBuilder application)
    {
    }

    /// <summary>
    /// Order for loading
    /// </summary>
    public int Order => 1;
}
