using Fendalia.Plugin.Misc.XMLFeedsGeneral.Services.Implementations;
using Fendalia.Plugin.Misc.XMLFeedsGeneral.Services.Interfaces;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Infrastructure;

namespace Fendalia.Plugin.Misc.XMLFeedsGeneral.Infrastructure.PluginStartup;

/// <summary>
/// Represents object for the configuring services on application startup
/// </summary>
internal class XMLFeedsStartup : INopStartup
{
    /// <summary>
    /// Add and configure any of the middleware
    /// </summary>
    /// <param name="services">Collection of service descriptors</param>
    /// <param name="configuration">Configuration of the application</param>
    public void ConfigureServices(IServiceCollection services, IConfiguration configuration)
    {
        // Scoped so each request gets its own instances, matching the scoped repositories they
        // rely on.
        services.AddScoped<IXmlFeedsAdminService, XmlFeedsAdminService>();
        services.AddScoped<IXmlFeedExportService, XmlFeedExportService>();
    }

    /// <summary>
    /// Configure the using of added middleware
    /// </summary>
    /// <param name="application">Builder for configuring an application's request pipeline</param>
    public void Configure(IApplicationBuilder application)
    {
    }

    /// <summary>
    /// Gets order of this startup configuration implementation
    /// </summary>
    public int Order => 1;
}
