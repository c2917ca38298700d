/*
 * Plugs the data synchronization services into the nopCommerce host at startup. ConfigureServices
 * swaps the core checkout model factory for a custom one and switches the API controllers to
 * Newtonsoft JSON with XML support. It also turns off automatic model-state 400 responses, so each
 * controller shapes its own error body. Finally it registers the Basic auth filter, the API caller
 * factory, and every job service, processor and helper as scoped.
 */
using Fendalia.Plugin.Widgets.DataSynchronization.ApiCommunication.Filters;
using Fendalia.Plugin.Widgets.DataSynchronization.ApiCommunication.Services;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCategories.Services;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCategories.Services.Helpers;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCustomers.Services;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCustomers.Services.Helpers;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationFiles.Services;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationOrders.Factory;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationOrders.Services;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationOrders.Services.Helpers;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationProducts.Services;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationProducts.Services.Helpers;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Diagnostics;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Nop.Core.Infrastructure;
using Nop.Web.Factories;



namespace Fendalia.Plugin.Widgets.DataSynchronization.Infrastructure
{
    public class DataSynchronizationStartup : INopStartup
    {
        /// <summary>
        /// nopCommerce runs startups in ascending Order, so int.MaxValue places this one last. That
        /// lets it see, and replace, registrations the core has already made.
        /// </summary>
        public int Order => int.MaxValue;

        public void Configure(IApplicationBuilder application)
        {
            application.UseStatusCodePages(
                async context =>
                {
                    var response = context.HttpContext.Response;
                    var request = context.HttpContext.Request;
                }
            );
        }

        public void ConfigureServices(IServiceCollection services, IConfiguration configuration)
        {
            // disable service validation because we will use "custom" CheckoutModelFactory
            var serviceToRemove = services.FirstOrDefault(d => d.ServiceType == typeof(ICheckoutModelFactory));
            // Only the first ICheckoutModelFactory descriptor is removed.
            // CustomCheckoutModelFactory is added later in this method, so it becomes the
            // registration resolved for that interface.
            if (serviceToRemove != null)
            {
                services.Remove(serviceToRemove);
            }

            services.AddScoped<ICreateApiRequest, CreateApiRequest>();

            services.AddControllers(options =>
            {
                // With this set to true, an Accept header such as application/xml selects the XML
                // formatter added below instead of always answering JSON.
                options.RespectBrowserAcceptHeader = true;
            })
                .AddXmlSerializerFormatters()
                .AddNewtonsoftJson(options =>
                {
                    // Unknown JSON properties in a request body are ignored rather than failing
                    // deserialization.
                    options.SerializerSettings.MissingMemberHandling = MissingMemberHandling.Ignore;
                    // include null values when serializing to json
                    options.SerializerSettings.NullValueHandling = NullValueHandling.Include;
                });

            // suppress required validation message
            services.Configure<ApiBehaviorOptions>(options =>
            {
                // With the automatic 400 turned off, an invalid model still reaches the action,
                // which is why each API action checks ModelState itself.
                options.SuppressModelStateInvalidFilter = true;
            });

            // register api caller factory
            services.AddScoped<ApiCallerFactory>();
            // ServiceFilter resolves BasicAuthFilter from the container for each request, so the
            // filter must be registered here.
            services.AddScoped<BasicAuthFilter>();



            //SynchroSegmentJob
            services.AddScoped<ISynchroSegmentJobService, SynchroSegmentJobService>();
            // The processors are registered as concrete classes, so consumers resolve them by type
            // rather than through an interface. Scoped lifetime gives one instance per request, or
            // per scope created for background work.
            services.AddScoped<SegmentDeleteProcessor>();
            services.AddScoped<SegmentUpdateProcessor>();
            services.AddScoped<SegmentInsertProcessor>();


            //SynchroProductJob
            services.AddScoped<ISynchroProductJobService, SynchroProductJobService>();
            services.AddScoped<ProductDeleteProcessor>();
            services.AddScoped<ProductUpdateProcessor>();
            services.AddScoped<ProductInsertProcessor>();
            services.AddScoped<ProductUnitHelper>();
            services.AddScoped<ProductProcessor>();

            //SynchroCustomerJob
            services.AddScoped<ISynchroCustomerJobService, SynchroCustomerJobService>();
            services.AddScoped<CustomerDeleteProcessor>();
            services.AddScoped<CustomerUpdateProcessor>();
            services.AddScoped<CustomerInsertProcessor>();
            services.AddScoped<AddressHelper>();
            services.AddScoped<CustomerOzMapper>();

            //SynchroOrderJob
            services.AddScoped<ICheckoutModelFactory, CustomCheckoutModelFactory>();

            services.AddScoped<ISynchroOrderJobService, SynchroOrderJobService>();
            services.AddScoped<OrderGetProcessor>();
            services.AddScoped<OrderUpdateProcessor>();
            services.AddScoped<XmlHelper>();

            //Documents
            services.AddScoped<FileService>();
        }
    }
}
