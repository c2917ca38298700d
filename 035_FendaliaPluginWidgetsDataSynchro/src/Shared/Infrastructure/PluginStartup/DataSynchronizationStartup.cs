/*
 * Registers the plugin's services with dependency injection and replaces two core services with
 * plugin versions. ConfigureServices swaps the checkout model factory and the price calculation
 * service. It also sets up controllers with XML and Newtonsoft JSON formatters, turns off
 * automatic 400 responses for invalid models, and adds the processors, helpers and job services
 * each synchronization area resolves. Most registrations are scoped, so one instance serves a
 * request, while the generic fire-and-forget service and FileContainerHelper are singletons.
 * Configure adds a status-code-pages handler to the request pipeline.
 */
using Fendalia.Plugin.Widgets.DataSynchronization.Shared.Api.Factories;
using Fendalia.Plugin.Widgets.DataSynchronization.Shared.Api.Filters;
using Fendalia.Plugin.Widgets.DataSynchronization.Shared.Api.Services.Implementations;
using Fendalia.Plugin.Widgets.DataSynchronization.Shared.Api.Services.Interfaces;
using Fendalia.Plugin.Widgets.DataSynchronization.Shared.Services.Implementations;
using Fendalia.Plugin.Widgets.DataSynchronization.Shared.Services.Interfaces;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCategories.Services.Helpers;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCategories.Services.Implementations;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCategories.Services.Interfaces;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCustomers.InterPluginHandlers.Implementations;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCustomers.InterPluginHandlers.Interfaces;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCustomers.Services.Helpers;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCustomers.Services.Implementations;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCustomers.Services.Interfaces;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationFiles.Services;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationFiles.Services.Implementations;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationOrders.Factories.Public;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationOrders.Services.Helpers;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationOrders.Services.Implementations;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationOrders.Services.Interfaces;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationPriceLists.Services;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationPriceLists.Services.Implementations;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationPriceLists.Services.Interfaces;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationProducts.Services.Helpers;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationProducts.Services.Implementations;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationProducts.Services.Interfaces;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationStores.Services.Implementations;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationStores.Services.Interfaces;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Infrastructure;
using Nop.Services.Catalog;
using Nop.Services.Seo;
using Nop.Web.Factories;

namespace Fendalia.Plugin.Widgets.DataSynchronization.Shared.Infrastructure.PluginStartup
{
    public class DataSynchronizationStartup : INopStartup
    {
        /// <summary>
        /// int.MaxValue puts this startup at the end of the startup order, so its registrations
        /// follow the core ones and the replacements below find the core descriptors already
        /// present.
        /// </summary>
        public int Order => int.MaxValue;
        public void Configure(IApplicationBuilder application)
        {
            application.UseStatusCodePages(async context =>
            {
                var response = context.HttpContext.Response;
                var request = context.HttpContext.Request;

            });
        }

        public void ConfigureServices(IServiceCollection services, IConfiguration configuration)
        {


            // Only the first descriptor for the interface is removed. Because the custom one is
            // added afterwards, resolving a single ICheckoutModelFactory yields
            // CustomCheckoutModelFactory, as the container returns the last registration.
            var checkoutFactory = services.FirstOrDefault(d => d.ServiceType == typeof(ICheckoutModelFactory));
            if (checkoutFactory is not null) services.Remove(checkoutFactory);
            services.AddScoped<ICheckoutModelFactory, CustomCheckoutModelFactory>();

            // The same swap for pricing: anything that asks for IPriceCalculationService receives
            // PriceListPriceCalculationService instead of the core implementation.
            var priceCalculationServiceFactory = services.FirstOrDefault(d => d.ServiceType == typeof(IPriceCalculationService));
            if (priceCalculationServiceFactory is not null) services.Remove(priceCalculationServiceFactory);
            services.AddScoped<IPriceCalculationService, PriceListPriceCalculationService>();


            services.AddScoped<IApiRequestExecutor, ApiRequestExecutor>();

            // Add services to the collection
            services.AddControllers(options => { options.RespectBrowserAcceptHeader = true; }).AddXmlSerializerFormatters()
                .AddNewtonsoftJson(options =>
                {
                    // Incoming JSON with properties the target type lacks is accepted without
                    // error, and null properties are written out rather than omitted.
                    options.SerializerSettings.MissingMemberHandling = Newtonsoft.Json.MissingMemberHandling.Ignore;
                    options.SerializerSettings.NullValueHandling = Newtonsoft.Json.NullValueHandling.Include;
                });

            services.Configure<Microsoft.AspNetCore.Mvc.ApiBehaviorOptions>(options =>
            {
                // With the automatic invalid-model filter off, actions on API controllers receive
                // invalid input instead of an automatic 400 response, so they must check
                // ModelState themselves.
                options.SuppressModelStateInvalidFilter = true;
            });

            services.AddScoped<IStoreMappingDelete, StoreMappingDelete>();
            services.AddScoped<MS5ExternalApiClientFactory>();
            services.AddScoped<BasicAuthFilter>();
            // This is an open generic singleton, so each closed type FireAndForgetTaskService<T>
            // gets one instance for the application's lifetime.
            services.AddSingleton(typeof(FireAndForgetTaskService<>));
            services.AddScoped<IUrlRecordService, UrlRecordService>();

            services.AddScoped<ISynchroSegmentJobService, SynchroSegmentJobService>();
            // The insert, update and delete processors are registered by concrete type, so
            // consumers request the class itself rather than an interface.
            services.AddScoped<SegmentDeleteProcessor>();
            services.AddScoped<SegmentUpdateProcessor>();
            services.AddScoped<SegmentInsertProcessor>();

            services.AddScoped<IProductProcessor, ProductProcessor>();
            services.AddScoped<IUrlRecordHelper, UrlRecordHelper>();
            services.AddScoped<ProductDeleteProcessor>();
            services.AddScoped<ProductUpdateProcessor>();
            services.AddScoped<ProductInsertProcessor>();
            services.AddScoped<ProductUnitHelper>();
            services.AddScoped<ISynchroProductJobService, SynchroProductJobService>();

            services.AddScoped<ICustomerOzHubClient, CustomerOzHubClient>();
            services.AddScoped<ISynchroCustomerJobService, SynchroCustomerJobService>();
            services.AddScoped<AddressAttributeHelper>();
            services.AddScoped<CountryHelper>();
            services.AddScoped<CustomerDeleteProcessor>();
            services.AddScoped<CustomerUpdateProcessor>();
            services.AddScoped<CustomerInsertProcessor>();
            services.AddScoped<AddressHelper>();
            services.AddScoped<SalesRepresentativeProcessor>();

            services.AddScoped<ISynchroOrderJobService, SynchroOrderJobService>();
            services.AddScoped<OrderGetProcessor>();
            services.AddScoped<OrderUpdateProcessor>();
            // The namespace-qualified name selects the XmlHelper from the order area's helpers
            // namespace.
            services.AddScoped<SynchronizationOrders.Services.Helpers.XmlHelper>();

            services.AddScoped<FileService>();
            services.AddScoped<CustomerContainerHelper>();
            // A singleton, so the scope it opens for the background work comes from the root
            // provider and outlives the request.
            services.AddSingleton<FileContainerHelper>();
            services.AddScoped<StoreContainerHelper>();
            // The store job's error path asks for the file logger.
            services.AddScoped<Fendalia.Nop.Utils.Logging.Logger>(_ => new Fendalia.Nop.Utils.Logging.StaticLoggerHelper());
            services.AddScoped<ISynchroStoreService, SynchroStoreService>();

            services.AddScoped<IPriceListService, PriceListService>();
            services.AddScoped<IPriceLevelService, PriceLevelService>();

        }
    }
}
