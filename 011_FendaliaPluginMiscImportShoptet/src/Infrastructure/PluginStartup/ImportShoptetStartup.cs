using Fendalia.Plugin.Misc.ImportShoptet.Services.Implementations;
using Fendalia.Plugin.Misc.ImportShoptet.Services.Interfaces;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Infrastructure;

namespace Fendalia.Plugin.Misc.ImportShoptet.Infrastructure.PluginStartup;

/// <summary>
/// Represents object for the configuring services on application startup
/// </summary>
public class ImportShoptetStartup : INopStartup
{
    /// <summary>
    /// Add and configure any of the middleware
    /// </summary>
    /// <param name="services">Collection of service descriptors</param>
    /// <param name="configuration">Configuration of the application</param>
    public void ConfigureServices(IServiceCollection services, IConfiguration configuration)
    {
        // Every service is scoped, one instance per request, so a single import shares its helpers
        // within that request.
        services.AddScoped<IImportShoptetAdminService, ImportShoptetAdminService>();
        services.AddScoped<IShoptetProductImportFacadeService, ShoptetProductImportFacadeService>();
        services.AddScoped<IShoptetCategoryImportFacadeService, ShoptetCategoryImportFacadeService>();
        services.AddScoped<IShoptetProductImportService, ShoptetProductImportService>();
        services.AddScoped<IShoptetCategoryImportService, ShoptetCategoryImportService>();
        services.AddScoped<IXmlTransformService, XmlTransformService>();
        services.AddScoped<IUrlRecordHelperService, UrlRecordHelperService>();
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
