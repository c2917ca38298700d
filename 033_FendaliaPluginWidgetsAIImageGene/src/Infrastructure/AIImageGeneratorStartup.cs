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
            // Registers MVC controllers and the image service. Scoped, so each request gets its
            // own ApiCallerService instance.
            services.AddControllers();
            services.AddScoped<ApiCallerService>();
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
