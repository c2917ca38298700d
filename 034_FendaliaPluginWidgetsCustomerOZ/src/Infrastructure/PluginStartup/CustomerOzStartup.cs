/*
 * Registers the plugin's order consumer and services as scoped dependencies and adds a named query
 * to the shared hub registry, so other plugins can send resolved mapping lists here. The query
 * resolves CustomerOzPublicHubHandler from the service provider passed with each call and returns
 * the handler's JSON string.
 */
using Fendalia.Plugin.Widgets.CustomerOZ.Infrastructure.Events;
using Fendalia.Plugin.Widgets.CustomerOZ.InterPluginHandlers.Implementations;
using Fendalia.Plugin.Widgets.CustomerOZ.Services.Implementations;
using Fendalia.Plugin.Widgets.CustomerOZ.Services.Interfaces;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Orders;
using Nop.Core.Infrastructure;
using Nop.Services.Events;
using Fendalia.Nop.Utils.SynchronizationHandlerRegistry;
using System.Text.Json;
using System;
using Fendalia.Plugin.Widgets.CustomerOZ.InterPluginHandlers.Models;

namespace Fendalia.Plugin.Widgets.CustomerOZ.Infrastructure.PluginStartup;

public class CustomerOzStartup : INopStartup
{
    /// <summary>
    /// Sets this startup's position among the INopStartup classes.
    /// </summary>
    public int Order => 1;

    /// <summary>
    /// No middleware is added.
    /// </summary>
    public void Configure(IApplicationBuilder application)
    {
    }

    public void ConfigureServices(IServiceCollection services, IConfiguration configuration)
    {
        // Register Event Consumers
        services.AddScoped<IConsumer<OrderPlacedEvent>, OrderPlacedConsumer>();
        
        // Register services
        services.AddScoped<ICustomerOzSynchronizationService, CustomerOzSynchronizationService>();
        services.AddScoped<ISalesRepresentativeService, SalesRepresentativeService>();
        services.AddScoped<ISalesRepresentativeCustomerMappingService, SalesRepresentativeCustomerMappingService>();
        services.AddScoped<CustomerOzPublicHubHandler>();

        // Callers must use this exact name to reach the handler.
        HubSynchronizationRegistry.RegisterQuery(
            "Fendalia.CustomerOZ.SyncResolvedMappings",
            async (entityId, data, sp) =>
            {
                var handler = sp.GetRequiredService<CustomerOzPublicHubHandler>();
                return await handler.HandleSyncResolvedMappingsAsync(entityId, data, sp);
            });
    }
}
