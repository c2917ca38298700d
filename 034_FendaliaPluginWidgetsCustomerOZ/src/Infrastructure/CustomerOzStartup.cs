using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Orders;
using Nop.Core.Infrastructure;
using Nop.Services.Events;
using Fendalia.Nop.Utils;
using Fendalia.Nop.Utils.SynchronizationHandlerRegistry;
using Fendalia.Plugin.Widgets.CustomerOZ.InterPluginHandlers.Implementations;
using Fendalia.Plugin.Widgets.CustomerOZ.Processors;
using Fendalia.Plugin.Widgets.CustomerOZ.Services.Implementations;
using Fendalia.Plugin.Widgets.CustomerOZ.Services.Interfaces;

namespace Fendalia.Plugin.Widgets.CustomerOZ.Infrastructure
{
    /// <summary>
    /// Represents object for the configuring services on application startup
    /// </summary>
    public class CustomerOzStartup : INopStartup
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
        /// <param name="configuration">Configuration of the application</param>
        public void ConfigureServices(IServiceCollection services, IConfiguration configuration)
        {
            // Registered as an event consumer so that order placement triggers the stamping.
            services.AddScoped<IConsumer<OrderPlacedEvent>, OzOrderProcessor>();
            services.AddScoped<ICustomerOzSynchronizationService, CustomerOzSynchronizationService>();
            services.AddScoped<ISalesRepresentativeService, SalesRepresentativeService>();
            services.AddScoped<ISalesRepresentativeCustomerMappingService, SalesRepresentativeCustomerMappingService>();

            // Registered on its own so the hub query below can resolve it from the request's
            // service provider.
            services.AddScoped<CustomerOzPublicHubHandler>();

            // The query name is the contract with the hub. Renaming it breaks callers that use the
            // old string.
            HubSynchronizationRegistry.RegisterQuery(
                "Fendalia.CustomerOZ.SyncResolvedMappings",
                async (entityId, data, sp) => await sp.GetRequiredService<CustomerOzPublicHubHandler>().HandleSyncResolvedMappingsAsync(entityId, data, sp));
        }
    }
}
