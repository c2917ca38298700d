/*
 * Registers the DPD plugin's services with the host's dependency injection container; Configure
 * adds nothing to the request pipeline. Most services are scoped, so each request gets its own
 * instances. The API service is a typed HTTP client. DPDShipmentStatusService is registered once
 * as its concrete type and then exposed under two interfaces, so within one scope both interfaces
 * resolve to the same object and share whatever state it holds. The shared shipping library's
 * warehouse services and pickup-point filter are wired in here as well.
 */
using Fendalia.Nop.Shipping.Extensions;
using Fendalia.Nop.Shipping.Services.Implementations;
using Fendalia.Nop.Shipping.Services.Interfaces;
using Fendalia.Plugin.Shipping.DPD.Core.Domain;
using Fendalia.Plugin.Shipping.DPD.Factories.Public;
using Fendalia.Plugin.Shipping.DPD.Infrastructure.Trackers;
using Fendalia.Plugin.Shipping.DPD.Services;
using Fendalia.Plugin.Shipping.DPD.Services.Implementations;
using Fendalia.Plugin.Shipping.DPD.Services.Interfaces;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Infrastructure;
using Nop.Web.Factories;

namespace Fendalia.Plugin.Shipping.DPD.Infrastructure;

/// <summary>
/// Represents a DPD infrastructure startup; the event consumers are found and registered by the
/// host.
/// </summary>
public class DPDStartup : INopStartup
{
    public void ConfigureServices(IServiceCollection services, IConfiguration configuration)
    {
        // These registrations only map interfaces to implementations. Nothing is created until a
        // consumer in a request scope asks for the interface.
        services.AddScoped<IDPDShippingOptionService, DPDShippingOptionService>();
        services.AddScoped<IDPDShippingOptionModelService, DPDShippingOptionModelService>();
        // Typed client: the API service gets its HttpClient from the factory.
        services.AddHttpClient<IDPDApiService, DPDApiService>();

        // One instance per scope backs both interfaces.
        services.AddScoped<DPDShipmentStatusService>();
        // Both interface registrations resolve the concrete registration instead of naming the
        // class again. AddScoped<IInterface, Impl> for each interface would instead build two
        // separate instances per scope that share no state.
        services.AddScoped<IDPDShipmentStatusService>(sp => sp.GetRequiredService<DPDShipmentStatusService>());
        services.AddScoped<ICarrierShipmentEventService<DPDShipmentEvent>>(sp => sp.GetRequiredService<DPDShipmentStatusService>());

        services.AddScoped<IShippingCurrencyService, ShippingCurrencyService>();
        services.AddScoped<IDPDShipmentAdminService, DPDShipmentAdminService>();
        // The generic interface from the shared shipping library is closed over the DPD shipment
        // entity, so the bulk service is found by its entity type.
        services.AddScoped<IBulkOperationsWithCarrierShipmentsService<DPDShipment>, DPDShipmentBulkManagementService>();
        services.AddScoped<IDPDConfigurationService, DPDConfigurationService>();
        services.AddScoped<IDPDCheckoutService, DPDCheckoutService>();
        // This adds another registration for ICheckoutModelFactory. When a single service is
        // resolved, Microsoft's container returns the last registration for an interface, so
        // whether checkout gets this factory depends on the order in which startups run.
        services.AddScoped<ICheckoutModelFactory, DpdCheckoutModelFactory>();

        services.AddScoped<DPDShipmentTracker>();
        services.AddFendaliaPickupPointConsistencyFilter();

        services.AddScoped<IWarehouseStockService, WarehouseStockService>();
        services.AddScoped<IWarehouseAttributeService, WarehouseAttributeService>();
    }

    public void Configure(IApplicationBuilder application)
    {
    }

    /// <summary>
    /// The host sorts its INopStartup implementations by this value and runs lower values first.
    /// </summary>
    public int Order => 1;
}
