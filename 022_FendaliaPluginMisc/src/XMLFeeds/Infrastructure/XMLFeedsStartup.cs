using Fendalia.Plugin.Misc.XMLFeeds.Services;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Infrastructure;

namespace Fendalia.Plugin.Misc.XMLFeeds.Infrastructure;

/// <summary>
/// Represents startup class for XML feeds plugin
/// </summary>
internal class XMLFeedsStartup : INopStartup
{
    /// <summary>
    /// Order
    /// </summary>
    public int Order => 1;

    /// <summary>
    /// Configure services
    /// </summary>
    /// <param name="services">Service collection</param>
    /// <param name="configuration">Configuration</param>
    public void ConfigureServices(IServiceCollection services, IConfiguration configuration)
    {
        // Scoped lifetime gives one instance per HTTP request, matching the per-request store
        // context these services use.
        services.AddScoped<IGeneralFeedService, GeneralFeedService>();
        services.AddScoped<IGeneralFeedRoutingService, GeneralFeedRoutingService>();
        services.AddScoped<IXmlFeedsAdminService, XmlFeedsAdminService>();
    }

    /// <summary>
    /// Configure HTTP request pipeline
    /// </summary>
    /// <param name="application">Builder for configuring an application's request pipeline</param>
    public void Configure(IApplicationBuilder application)
    {
    }
}
