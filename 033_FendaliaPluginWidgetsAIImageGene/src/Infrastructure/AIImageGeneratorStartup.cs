using Fendalia.Plugin.Widgets.AIImageGenerator.Services.Implementations;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Infrastructure;

namespace Fendalia.Plugin.Widgets.AIImageGenerator.Infrastructure
{
    /// <summary>
    /// Represents plugin services registrator
    /// </summary>
    public class AIImageGeneratorStartup : INopStartup
    {
        /// <summary>
        /// Add and configure any of the middleware
        /// </summary>
        /// <param name="services">Collection of service descriptors</param>
        /// <param name="configuration">Configuration root of the application</param>
        public void ConfigureServices(IServiceCollection services, IConfiguration configuration)
        {
            // Registers MVC controllers and the image service, a typed client that gets its
            // HttpClient from the factory, named after the plugin because another plugin's client
            // is also called ApiCallerService.
            services.AddControllers();
            services.AddHttpClient<ApiCallerService>(AIImageGenereatorDefaults.PluginSystemName);
        }

        /// <summary>
        /// Configure the using of added middleware
        /// </summary>
        /// <param name="application">Builder for configuring an application's request pipeline</param>
        public void Configure(IApplicationBuilder application)
        {
        }

        /// <summary>
        /// Gets order of this startup configuration implementation
        /// </summary>

        public int Order
        {
            // A high order value makes this startup run after most others.
            get { return 9998; }
        }
    }
}
