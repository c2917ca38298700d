/*
 * Registers the plugin's pieces with dependency injection at startup. These are the index
 * creation, indexing and utility services, a replacement product service, an Elasticsearch client
 * built from stored settings, and one product event consumer for insert, update and delete.
 * Configure adds no middleware.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Catalog;
using Nop.Core.Events;
using Nop.Core.Infrastructure;
using Nop.Services.Catalog;
using Nop.Services.Configuration;
using Nop.Services.Events;
using Fendalia.Plugin.Misc.ElasticFulltextSearch.Services;
using Fendalia.Plugin.Misc.ElasticFulltextSearch.Events;
using Elasticsearch.Net;
using Nest;
using System;

namespace Fendalia.Plugin.Misc.ElasticFulltextSearch.Infrastructure
{
    public class ElasticFulltextSearchStartup : INopStartup
    {
        /// <summary>
        /// The highest order makes this startup run after the others. Its IProductService
        /// registration is therefore added last, and it is the one resolved when a single service
        /// is requested.
        /// </summary>
        public int Order => int.MaxValue;

        /// <summary>
        /// A static connection, created once and passed to every client the factory below builds.
        /// </summary>
        private static readonly IConnection SharedConnection = new HttpConnection();

        public void Configure(IApplicationBuilder application)
        {
        }

        public void ConfigureServices(IServiceCollection services, IConfiguration configuration)
        {
            // Registrace controlleru (plugin UI)
            services.AddControllers();

            // Registrace služeb
            services.AddScoped<ElasticIndexingService>();
            services.AddScoped<ElasticIndexCreationService>();
            services.AddScoped<ElasticUtilsService>();
            // The product service interface resolves to the Elastic implementation. It is also
            // registered under its own type.
            services.AddScoped<IProductService, ElasticProductService>();
            services.AddScoped<ElasticProductService>();
            // The factory runs once per scope and blocks on loading settings, so a changed address
            // takes effect in new scopes.
            services.AddScoped<IElasticClient>(serviceProvider =>
            {
                var settingService = serviceProvider.GetRequiredService<ISettingService>();
                var settings = settingService.LoadSettingAsync<ElasticFulltextSearchSettings>().GetAwaiter().GetResult();
                if (!Uri.TryCreate(settings.ServerAddress?.TrimEnd('/'), UriKind.Absolute, out var uri))
                {
                    // Fallback pokud není správně nastaveno
                    uri = new Uri("http://localhost:9200");
                }
                var connectionSettings = new ConnectionSettings(new SingleNodeConnectionPool(uri), SharedConnection)
                    .DefaultIndex(settings.IndexName);
                return new ElasticClient(connectionSettings);
            });

            // Registrace eventových konzumentů
            services.AddScoped<IConsumer<EntityInsertedEvent<Product>>, ProductElasticEventConsumer>();
            services.AddScoped<IConsumer<EntityUpdatedEvent<Product>>, ProductElasticEventConsumer>();
            services.AddScoped<IConsumer<EntityDeletedEvent<Product>>, ProductElasticEventConsumer>();
        }
    }
}
