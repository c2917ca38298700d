using Fendalia.Plugin.Misc.EshopManager.Services.Implementations.Customers;
using Fendalia.Plugin.Misc.EshopManager.Services.Implementations.Products;
using Fendalia.Plugin.Misc.EshopManager.Services.Implementations.Roles;
using Fendalia.Plugin.Misc.EshopManager.Services.Implementations.Categories;
using Fendalia.Plugin.Misc.EshopManager.Services.Implementations.Shared;
using Fendalia.Plugin.Misc.EshopManager.Services.Interfaces.Customers;
using Fendalia.Plugin.Misc.EshopManager.Services.Interfaces.Products;
using Fendalia.Plugin.Misc.EshopManager.Services.Interfaces.Roles;
using Fendalia.Plugin.Misc.EshopManager.Services.Interfaces.Categories;
using Fendalia.Plugin.Misc.EshopManager.Services.Interfaces.Shared;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Infrastructure;

namespace Fendalia.Plugin.Misc.EshopManager.Infrastructure.PluginStartup;

/// <summary>
/// Represents object for the configuring services on application startup
/// </summary>
public class EshopManagerStartup : INopStartup
{
    /// <summary>
    /// Gets order of this startup configuration implementation
    /// </summary>
    public int Order => 1;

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
    /// <param name="configuration">Configuration root of the application</param>
    public void ConfigureServices(IServiceCollection services, IConfiguration configuration)
    {
        // Scoped lifetime gives one instance per request, matching the request-scoped platform
        // services these implementations can depend on.
        services.AddScoped<IEshopManagerProductService, EshopManagerProductService>();
        services.AddScoped<IEshopManagerCustomerService, EshopManagerCustomerService>();
        services.AddScoped<IEshopManagerRoleService, EshopManagerRoleService>();
        services.AddScoped<IEshopManagerCustomerRoleMappingService, EshopManagerCustomerRoleMappingService>();
        services.AddScoped<IEshopManagerCategoryRoleService, EshopManagerCategoryRoleService>();
        services.AddScoped<IEshopManagerProductRoleService, EshopManagerProductRoleService>();
        services.AddScoped<IEshopManagerCategoryService, EshopManagerCategoryService>();
        services.AddScoped<IEshopManagerExternalErpEditabilityService, EshopManagerExternalErpEditabilityService>();

        // Needed by BasicAuthenticationFilter, which reads the current request through
        // IHttpContextAccessor.
        services.AddHttpContextAccessor();
    }
}
