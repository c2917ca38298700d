/*
 * Registers the plugin's services in the nopCommerce container, all with scoped lifetime. It also
 * adds the event consumers for page rendering and order placement, plus an MVC filter for shipment
 * deletion and a shared pickup-point consistency filter. Configure adds nothing to the request
 * pipeline.
 */
using Fendalia.Nop.Shipping.Extensions;
using Fendalia.Nop.Shipping.Services.Implementations;
using Fendalia.Nop.Shipping.Services.Interfaces;
using Fendalia.Plugin.Shipping.Packeta.Core.Domain;
using Fendalia.Plugin.Shipping.Packeta.Infrastructure.Events;
using Fendalia.Plugin.Shipping.Packeta.Infrastructure.Trackers;
using Fendalia.Plugin.Shipping.Packeta.Presentation.Filters;
using Fendalia.Plugin.Shipping.Packeta.Services.Implementations;
using Fendalia.Plugin.Shipping.Packeta.Services.Interfaces;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Orders;
using Nop.Core.Infrastructure;
using Nop.Services.Events;
using Nop.Web.Framework.Events;

namespace Fendalia.Plugin.Shipping.Packeta.Infrastructure.PluginStartup;

public class PacketaStartup : INopStartup
{
    /// <summary>
    /// Startup order value passed to nopCommerce when it sorts INopStartup classes.
    /// </summary>
    public int Order => 1;

    public void Configure(IApplicationBuilder application)
    {
    }

    public void ConfigureServices(IServiceCollection services, IConfiguration configuration)
    {
        // Register services
        services.AddScoped<IPacketaShippingOptionService, PacketaShippingOptionService>();
        services.AddScoped<IPacketaShippingOptionModelService, PacketaShippingOptionModelService>();
        services.AddScoped<IPacketaShipmentAdminService, PacketaShipmentAdminService>();
        services.AddScoped<IBulkOperationsWithCarrierShipmentsService<PacketaShipment>, PacketaShipmentBulkManagementService>();
        // Concrete registration first; the interface aliases resolve the same scoped instance.
        services.AddScoped<PacketaShipmentStatusService>();
        // Resolving through the concrete type keeps one instance per scope behind both interfaces.
        // Mapping each interface straight to the class would create separate instances with
        // separate state.
        services.AddScoped<IPacketaShipmentStatusService>(sp => sp.GetRequiredService<PacketaShipmentStatusService>());
        services.AddScoped<ICarrierShipmentEventService<PacketaShipmentEvent>>(sp =>
            sp.GetRequiredService<PacketaShipmentStatusService>());
        services.AddScoped<IPacketaApiService, PacketaApiService>();
        services.AddScoped<IShippingCurrencyService, ShippingCurrencyService>();
        services.AddScoped<IPacketaConfigurationService, PacketaConfigurationService>();
        services.AddScoped<IPacketaCheckoutService, PacketaCheckoutService>();
        // These consumers are registered by hand here, next to the rest of the plugin services.
        services.AddScoped<IConsumer<PageRenderingEvent>, PacketaPageRenderingConsumer>();
        services.AddScoped<IConsumer<OrderPlacedEvent>, PacketaOrderPlacedConsumer>();
        services.AddScoped<IWarehouseStockService, WarehouseStockService>();
        services.AddScoped<IWarehouseAttributeService, WarehouseAttributeService>();
        services.AddScoped<PacketaDeleteShipmentFilter>();
        services.AddScoped<PacketaShipmentTracker>();

        services.AddMvc(options =>
        {
            // The filter is resolved from the container per use and given a large negative order,
            // so it runs before filters that keep the default order of zero.
            options.Filters.AddService<PacketaDeleteShipmentFilter>(order: -2147483548);
        });

        services.AddFendaliaPickupPointConsistencyFilter();
    }
}
