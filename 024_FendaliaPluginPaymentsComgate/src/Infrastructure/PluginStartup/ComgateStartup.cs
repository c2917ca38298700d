using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Infrastructure;
using Nop.Web.Framework.Mvc.Routing;

namespace Fendalia.Plugin.Payments.Comgate.Infrastructure.PluginStartup;

/// <summary>
/// Order 9998 puts this startup near the end, after the framework has set up routing, so
/// UseEndpoints has a routing pipeline to attach to.
/// </summary>
public class ComgateStartup : INopStartup
{
    /// <summary>
    /// Order of this startup configuration implementation
    /// </summary>
    public int Order => 9998;

    /// <summary>
    /// Add and configure any of the middleware
    /// </summary>
    public void Configure(IApplicationBuilder application)
    {
        // The action defaults to HandlePayment on HandlerController; being attribute-routed, that
        // controller answers at /Handler only.
        application.UseEndpoints(endpoints =>
        {
            endpoints.MapControllerRoute(
                name: "plugin-payment",
                pattern: "plugins/comgate/payment/{action=HandlePayment}",
                defaults: new { controller = "Handler" });
        });
        // This adds a conventional default route on top of the routes nopCommerce registers
        // itself.
        application.UseEndpoints(endpoints =>
        {
            endpoints.MapControllerRoute(
                name: "default",
                pattern: "{controller=Home}/{action=Index}/{id?}");
        });
    }

    /// <summary>
    /// Add services to the application and configure service provider
    /// </summary>
    /// <param name="services">Collection of service descriptors</param>
    /// <param name="configuration">Configuration root of the application</param>
    public void ConfigureServices(IServiceCollection services, IConfiguration configuration)
    {
        // RouteProvider is registered as a singleton; it keeps no state, and the language pattern
        // is read only when routes are registered.
        services.AddControllers(); 
        services.AddSingleton<IRouteProvider, RouteProvider>();
    }
}
