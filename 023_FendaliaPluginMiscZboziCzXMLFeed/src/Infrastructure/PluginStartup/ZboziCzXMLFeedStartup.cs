using Fendalia.Plugin.Misc.ZboziCzXMLFeed.Services;
using Fendalia.Plugin.Misc.ZboziCzXMLFeed.Services.Implementations;
using Fendalia.Plugin.Misc.ZboziCzXMLFeed.Services.Interfaces;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Infrastructure;

namespace Fendalia.Plugin.Misc.ZboziCzXMLFeed.Infrastructure.PluginStartup;

/// <summary>
/// Registers the plugin's services; Order 1 places this after startups with lower order values.
/// </summary>
public class ZboziCzXMLFeedStartup : INopStartup
{
    /// <summary>
    /// Add and configure any of the middleware
    /// </summary>
    /// <param name="application">Builder for configuring an application's request pipeline</param>
    public void Configure(IApplicationBuilder application)
    {
    }

    /// <summary>
    /// Add services to the application and configure service provider
    /// </summary>
    /// <param name="services">Collection of service descriptors</param>
    /// <param name="configuration">Configuration of the application</param>
    public void ConfigureServices(IServiceCollection services, IConfiguration configuration)
    {
        // All services are scoped, giving one instance per request or per scheduled task run.
        services.AddScoped<ZboziCzConversionSender>();
        services.AddScoped<IZboziCzCategoryService, ZboziCzCategoryService>();
        services.AddScoped<IZboziCzXMLFeedConfigurationService, ZboziCzXMLFeedConfigurationService>();
        services.AddScoped<IZboziCzFeedGeneratorService,ZboziCzFeedGeneratorService>();
    }

    /// <summary>
    /// Gets order of this startup configuration implementation
    /// </summary>
    public int Order => 1;
}
