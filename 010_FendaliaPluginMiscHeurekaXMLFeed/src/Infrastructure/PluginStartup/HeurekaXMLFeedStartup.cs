/*
 * Registers the plugin's three service implementations for dependency injection with scoped
 * lifetime, giving one instance per request scope for the controllers and components that depend
 * on the interfaces. Configure adds no middleware.
 */
using Fendalia.Plugin.Misc.HeurekaXMLFeed.Services;
using Fendalia.Plugin.Misc.HeurekaXMLFeed.Services.Implementations;
using Fendalia.Plugin.Misc.HeurekaXMLFeed.Services.Interfaces;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Infrastructure;

namespace Fendalia.Plugin.Misc.HeurekaXMLFeed.Infrastructure.PluginStartup;

internal class HeurekaXMLFeedStartup : INopStartup
{
    /// <summary>
    /// Order sets where this startup runs relative to other INopStartup classes.
    /// </summary>
    public int Order => 1;

    public void Configure(IApplicationBuilder application)
    {
    }

    public void ConfigureServices(IServiceCollection services, IConfiguration configuration)
    {
        services.AddScoped<IHeurekaCategoryService, HeurekaCategoryService>();
        services.AddScoped<IHeurekaXMLFeedConfigurationService, HeurekaXMLFeedConfigurationService>();
        services.AddScoped<IHeurekaFeedGeneratorService, HeurekaFeedGeneratorService>();
    }
}
