/*
 * Registers the plugin's services with the dependency-injection container. It adds the indexing,
 * index-creation and utility services, swaps in ElasticProductService as IProductService, and
 * builds a per-scope Elasticsearch client from the stored settings. It also wires the product
 * event consumer and the marker and admin services.
 */
using Fendalia.Nop.Utils;
using Fendalia.Plugin.Misc.ElasticFulltextSearch.Infrastructure.Events;
using Fendalia.Plugin.Misc.ElasticFulltextSearch.Infrastructure.Settings;
using Fendalia.Plugin.Misc.ElasticFulltextSearch.Services.Helpers;
using Fendalia.Plugin.Misc.ElasticFulltextSearch.Services.Implementations;
using Fendalia.Plugin.Misc.ElasticFulltextSearch.Services.Interfaces;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Elasticsearch.Net;
using Nest;
using Nop.Core;
using Nop.Core.Configuration;
using Nop.Core.Domain.Catalog;
using Nop.Core.Events;
using Nop.Core.Infrastructure;
using Nop.Services.Catalog;
using Nop.Services.Configuration;
using Nop.Services.Events;
using System;

namespace Fendalia.Plugin.Misc.ElasticFulltextSearch.Infrastructure.PluginStartup
{
    public class ElasticFulltextSearchStartup : INopStartup
    {
        /// <summary>
        /// Running last puts these registrations after the core ones, and because the last
        /// registration wins when a single service is resolved, ElasticProductService replaces the
        /// built-in IProductService.
        /// </summary>
        public int Order => int.MaxValue;

        /// <summary>
        /// One static HttpConnection is passed to every client built below, so the many per-scope
        /// clients share a single transport.
        /// </summary>
        private static readonly IConnection SharedConnection = new HttpConnection();

        public void Configure(IApplicationBuilder application)
        {
        }

        public void ConfigureServices(IServiceCollection services, IConfiguration configuration)
        {
            services.AddControllers();

            services.AddScoped<ElasticIndexingService>();
            services.AddScoped<ElasticIndexCreationService>();
            services.AddScoped<ElasticUtilsService>();
            services.AddScoped<IProductService, ElasticProductService>();
            // This separate concrete registration means that injecting ElasticProductService
            // directly yields a different instance from the one resolved as IProductService in the
            // same scope.
            services.AddScoped<ElasticProductService>();

            // Runs once per scope, so a changed server address, index name or credentials take
            // effect on the next request with no restart.
            services.AddScoped<IElasticClient>(serviceProvider =>
            {
                var settingService = serviceProvider.GetRequiredService<ISettingService>();
                // Blocks on the async load because the factory is synchronous; no store id is
                // given, so the client uses the shared settings, not per-store values.
                var settings = settingService.LoadSettingAsync<ElasticFulltextSearchSettings>().GetAwaiter().GetResult();
                // Trims a trailing slash before parsing; a null, empty or non-absolute address
                // falls back to localhost:9200.
                var serverAddress = settings.ServerAddress?.TrimEnd('/');
                if (!Uri.TryCreate(serverAddress, UriKind.Absolute, out var baseUri))
                    baseUri = new Uri("http://localhost:9200");

                var connectionSettings = new ConnectionSettings(new SingleNodeConnectionPool(baseUri), SharedConnection)
                    .DefaultIndex(settings.IndexName)
                    .Authenticate(settings);

                return new ElasticClient(connectionSettings);
            });

            services.AddScoped<IConsumer<EntityInsertedEvent<Product>>, ProductElasticEventConsumer>();
           
            services.AddScoped<IConsumer<EntityUpdatedEvent<Product>>, ProductElasticEventConsumer>();
          
            services.AddScoped<IConsumer<EntityDeletedEvent<Product>>, ProductElasticEventConsumer>();

            services.AddScoped<IElasticMarkerService, ElasticMarkerService>();
            services.AddScoped<IElasticFulltextAdminService, ElasticFulltextAdminService>();

        }
    }
}
