using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Diagnostics;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Infrastructure;
using Fendalia.Plugin.Misc.S5SynchroOrder.Factory;
using Nop.Web.Factories;
using Fendalia.Plugin.Misc.S5SynchroOrder.Services;
using Fendalia.Plugin.Misc.S5SynchroOrder.Services.Helpers;

namespace Fendalia.Plugin.Misc.S5SynchroOrder.Services
{
    /// <summary>
    /// Represents object for the configuring services on application startup
    /// </summary>
    public class SynchroOrderJobServiceStartup : INopStartup
    {
        /// <summary>
        /// Add and configure any of the middleware
        /// </summary>
        /// <param name="services">Collection of service descriptors</param>
        /// <param name="configuration">Configuration of the application</param>
        public void ConfigureServices(IServiceCollection services, IConfiguration configuration)
        {
            // Only the first registration is removed, so any other registrations of the interface
            // stay in the collection.
            var oldCheckoutModelFactoryService = services.FirstOrDefault(d => d.ServiceType == typeof(ICheckoutModelFactory));
            if (oldCheckoutModelFactoryService != null)
            {
                services.Remove(oldCheckoutModelFactoryService);
            }
            // Added after the removal, so resolving ICheckoutModelFactory yields the custom
            // factory.
            services.AddScoped<ICheckoutModelFactory, CustomCheckoutModelFactory>();
            services.AddScoped<ISynchroOrderJobService, SynchroOrderJobService>();
            services.AddScoped<OrderGetProcessor>();
            services.AddScoped<OrderUpdateProcessor>();
            services.AddScoped<XmlHelper>();
        }

        /// <summary>
        /// Configure the using of added middleware
        /// </summary>
        /// <param name="application">Builder for configuring an application's request pipeline</param>
        public void Configure(IApplicationBuilder application)
        {
            // Runs only for responses that have no body yet, with a status code from 400 to 599.
            application.UseStatusCodePages(async context =>
            {
                var response = context.HttpContext.Response;

                // Check for API 404s
                if (context.HttpContext.Request.Path.StartsWithSegments("/api") && response.StatusCode == 404)
                {
                    response.ContentType = "application/json"; // Ensure content type is JSON
                    await response.WriteAsync("{\"success\": false, \"message\": \"Error 404: API endpoint not found.\"}");
                    return;
                }
            });
        }

        /// <summary>
        /// Gets order of this startup configuration implementation
        /// </summary>
        public int Order => int.MaxValue;
    }
}
