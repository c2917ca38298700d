using Fendalia.Plugin.Widgets.ShippingDeadline.Services.Implementations;
using Fendalia.Plugin.Widgets.ShippingDeadline.Services.Interfaces;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Infrastructure;

namespace Fendalia.Plugin.Widgets.ShippingDeadline.Infrastructure.PluginStartup;

/// <summary>
/// Represents object for the configuring services and middleware on application startup
/// </summary>
public class ShippingDeadlineStartup : INopStartup
{
    /// <summary>
    /// Add and configure any of the middleware
    /// </summary>
    /// <param name="services">Collection of service descriptors</param>
    /// <param name="configuration">Configuration of the application</param>
    public void ConfigureServices(IServiceCollection services, IConfiguration configuration)
    {
        // Registers MVC controllers so the admin configuration controller can be discovered from
        // this assembly.
        services.AddControllers();
        // Scoped lifetimes give one instance per request, matching the scoped nopCommerce services
        // these depend on.
        services.AddScoped<IShippingDeadlineAdminService, ShippingDeadlineAdminService>();
        services.AddScoped<IShippingDeadlineService, ShippingDeadlineService>();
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
    public int Order => int.MaxValue;
}
