using Fendalia.Plugin.Shipping.Geis.Consumers;
using Fendalia.Plugin.Shipping.Geis.Interfaces;
using Fendalia.Plugin.Shipping.Geis.Services; 
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Orders;
using Nop.Core.Infrastructure;
using Nop.Services.Configuration;
using Nop.Services.Events;
using Nop.Web.Framework.Events;

namespace Fendalia.Plugin.Shipping.Geis.Infrastructure;

/// <summary>
/// Represents object for the configuring services on application startup
/// </summary>
public class GeisStartup : INopStartup
{
    /// <summary>
    /// Add and configure any of the middleware
    /// </summary>
    /// <param name="services">Collection of service descriptors</param>
    /// <param name="configuration">Configuration root of the application</param>
    public void ConfigureServices(IServiceCollection services, IConfiguration configuration)
    {
        // Event consumers
        services.AddScoped<IConsumer<PageRenderingEvent>, GeisPageRenderingConsumer>();

        // Scoped registration gives each request its own consumer instance.
        services.AddScoped<IConsumer<OrderPlacedEvent>, GeisOrderPlacedConsumer>();

        // In-memory cache (zone route)
        services.AddMemoryCache();

        // Delegate, který vytvoří RequestHeader pro každé volání
        services.AddTransient<Func<GServiceProd.RequestHeader>>(sp =>
        {
            // Settings are loaded once, when this delegate is first resolved, and the returned
            // factory keeps that instance, so later changes to the client code or password are not
            // seen by it.
            var settingService = sp.GetRequiredService<ISettingService>();
            // Blocking on the async load is needed because a service factory cannot await; it runs
            // synchronously inside the container.
            var settings = settingService.LoadSettingAsync<GeisSettings>().GetAwaiter().GetResult();

            // Each call builds a fresh header from the captured settings, so callers never share
            // one header object.
            return () => new GServiceProd.RequestHeader
            {
                CustomerCode = settings.ClientCode,
                Password = settings.ClientPassword,
                Language = GServiceProd.Language.CZ
            };
        });
        
        // Geis shipping
        services.AddScoped<IGeisShippingOptionService, GeisShippingOptionService>();
        // Status, admin and configure services are all scoped, one instance per request.

        services.AddScoped<IGeisShipmentStatusService, GeisShipmentStatusService>();
        services.AddScoped<IGeisShipmentAdminService, GeisShipmentAdminService>();

        services.AddScoped<IGeisConfigureService, GeisConfigureService>();
        
        // Shipment tracking
        services.AddScoped<GeisShipmentTracker>();
        
        // SOAP services
        services.AddScoped<IGeisSoapApiService, GeisSoapApi>();
        
        // Delivery API 
        services.AddScoped<IRouteTableProvider, SoapRouteTableProvider>();
        
        // Delivery Zone Map service
        services.AddSingleton<IZoneMapService, InMemoryZoneMapService>();
        // Scoped because ZoneResolver depends on the scoped SOAP service; the zone map it also
        // uses is a singleton and is shared across requests.
        services.AddScoped<Helpers.IZoneResolver, Helpers.ZoneResolver>();

        // GEIS export request builder — transientní
        services.AddTransient<IGeisExportRequestBuilder, GeisExportRequestBuilder>();
    }

    /// <summary>
    /// Configure the using of added middleware
    /// </summary>
    /// <param name="aGeisication">Builder for configuring an application's request pipeline</param>
    public void Configure(IApplicationBuilder aGeisication)
    {
    }

    /// <summary>
    /// Gets order of this startup configuration implementation
    /// </summary>
    public int Order => 1;
}
