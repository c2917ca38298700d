/*
 * Registers the plugin's services, event consumers and MVC filters in the dependency injection
 * container at startup, and Configure adds no middleware.
 */
using Fendalia.Plugin.Shipping.Packeta.Consumers;
using Fendalia.Plugin.Shipping.Packeta.Services;
using Fendalia.Nop.Shipping.Extensions;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Orders;
using Nop.Core.Infrastructure;
using Nop.Services.Events;
using Nop.Web.Framework.Events;

namespace Fendalia.Plugin.Shipping.Packeta.Infrastructure;

/// <summary>
/// Represents registration of plugin services
/// </summary>
public class PacketaStartup : INopStartup
{
    /// <summary>
    /// Order for registration
    /// </summary>
    public int Order => 1;

    /// <summary>
    /// Add and configure services
    /// </summary>
    public void ConfigureServices(IServiceCollection services, IConfiguration configuration)
    {
        // Scoped registrations give one instance per request scope, shared by everything resolved
        // within that request.
        services.AddScoped<IPacketaShippingOptionService, PacketaShippingOptionService>();
        services.AddScoped<IPacketaShipmentService, Services.PacketaShipmentService>();
        // These are registered under IConsumer<T> so that nopCommerce's event publisher finds
        // these handlers for page rendering and placed orders.
        services.AddScoped<IConsumer<PageRenderingEvent>, PacketaPageRenderingConsumer>();
        services.AddScoped<IConsumer<OrderPlacedEvent>, PacketaOrderPlacedConsumer>();
        services.AddScoped<PacketaDeleteShipmentFilter>();
        services.AddScoped<PacketaShipmentTracker>();
        services.AddMvc(options =>
        {
            // AddService resolves the filter from the container on each use, so it needs the
            // scoped registration above. Its order of int.MinValue + 100 makes it run before
            // filters with higher order values.
            options.Filters.AddService<PacketaDeleteShipmentFilter>(order: int.MinValue + 100);
        });

        services.AddFendaliaPickupPointConsistencyFilter();
    }

    /// <summary>
    /// Configure the using of added middleware
    /// </summary>
    public void Configure(IApplicationBuilder application)
    {
    }
}
