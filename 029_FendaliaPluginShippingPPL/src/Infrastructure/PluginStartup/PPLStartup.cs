/*
 * Registers the plugin's services with the dependency injection container at application startup.
 * Option, checkout, admin, configuration and warehouse services are registered as scoped, and the
 * API service gets a typed HttpClient. A single status service instance per scope backs two
 * interfaces. Event consumers for page rendering and order placement are added, along with the
 * shipment tracker and a pickup point consistency filter from the shared shipping library. No
 * middleware is configured.
 */
using Fendalia.Nop.Shipping.Extensions;
using Fendalia.Nop.Shipping.Services.Implementations;
using Fendalia.Nop.Shipping.Services.Interfaces;
using Fendalia.Plugin.Shipping.PPL.Core.Domain;
using Fendalia.Plugin.Shipping.PPL.Services.Implementations;
using Fendalia.Plugin.Shipping.PPL.Services.Interfaces;
using Fendalia.Plugin.Shipping.PPL.Infrastructure.Trackers;
using Fendalia.Plugin.Shipping.PPL.Infrastructure.Events;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Orders;
using Nop.Core.Infrastructure;
using Nop.Services.Events;
using Nop.Web.Framework.Events;

namespace Fendalia.Plugin.Shipping.PPL.Infrastructure.PluginStartup;

/// <summary>
/// Represents a PPL infrastructure startup
/// </summary>
public class PPLStartup : INopStartup
{
    /// <summary>
    /// Configures the services
    /// </summary>
    /// <param name="services">Collection of service descriptors</param>
    /// <param name="configuration">Configuration root of the application</param>
    public void ConfigureServices(IServiceCollection services, IConfiguration configuration)
    {
        services.AddScoped<IPPLShippingOptionService, PPLShippingOptionService>();
        // The typed client registration lets the HttpClient factory create the HttpClient handed
        // to the API service.
        services.AddHttpClient<IPPLApiService, PPLApiService>();

        // The concrete class is registered once, and both interfaces resolve through it. Within
        // one scope, status updates and shipment event queries share the same instance.
        services.AddScoped<PPLShipmentStatusService>();
        services.AddScoped<IPPLShipmentStatusService>(sp => sp.GetRequiredService<PPLShipmentStatusService>());
        services.AddScoped<ICarrierShipmentEventService<PPLShipmentEvent>>(sp => sp.GetRequiredService<PPLShipmentStatusService>());

        services.AddScoped<IShippingCurrencyService, ShippingCurrencyService>();
        services.AddScoped<IPPLShipmentAdminService, PPLShipmentAdminService>();
        services.AddScoped<IBulkOperationsWithCarrierShipmentsService<PPLShipment>, PPLShipmentBulkManagementService>();
        services.AddScoped<IPPLConfigureService, PPLConfigureService>();
        services.AddScoped<IPPLShippingOptionModelService, PPLShippingOptionModelService>();
        services.AddScoped<IPPLCheckoutService, PPLCheckoutService>();
        // Registered as consumers of these events, so the event publisher calls them when a page
        // renders or an order is placed.
        services.AddScoped<IConsumer<PageRenderingEvent>, PPLPageRenderingConsumer>();
        services.AddScoped<IConsumer<OrderPlacedEvent>, PPLOrderPlacedConsumer>();

        // Registered as the concrete type because PPLPlugin takes PPLShipmentTracker directly in
        // its constructor.
        services.AddScoped<PPLShipmentTracker>();
        services.AddFendaliaPickupPointConsistencyFilter();

        services.AddScoped<IWarehouseStockService, WarehouseStockService>();
        services.AddScoped<IWarehouseAttributeService, WarehouseAttributeService>();
    }

    /// <summary>
    /// Left empty because the plugin adds nothing to the request pipeline.
    /// </summary>
    public void Configure(IApplicationBuilder application)
    {
    }

    public int Order => 1;
}
