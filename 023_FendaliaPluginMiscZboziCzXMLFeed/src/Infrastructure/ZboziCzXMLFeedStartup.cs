/*
 * Registers the plugin's two services as scoped, so each request gets one instance, during
 * nopCommerce startup. Configure adds no middleware.
 */
using Fendalia.Plugin.Misc.ZboziCzXMLFeed.Services;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core;
using Nop.Core.Infrastructure;
using Nop.Web.Framework.Mvc.Routing;


namespace Fendalia.Plugin.Misc.ZboziCzXMLFeed.Infrastructure;

public class ZboziCzXMLFeedStartup : INopStartup
{
    /// <summary>
    /// Order 1 sets where this startup runs relative to other INopStartup implementations.
    /// </summary>
    public int Order => 1;

    public void Configure(IApplicationBuilder application)
    {
    }

    public void ConfigureServices(IServiceCollection services, IConfiguration configuration)
    {
        services.AddScoped<ZboziCzConversionSender>();
        services.AddScoped<IZboziCzCategoryService, ZboziCzCategoryService>();
    }
}
