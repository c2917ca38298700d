using Fendalia.Plugin.Misc.AddressAutocomplete.Services.Implementations;
using Fendalia.Plugin.Misc.AddressAutocomplete.Services.Interfaces;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Infrastructure;

namespace Fendalia.Plugin.Misc.AddressAutocomplete.Infrastructure.PluginStartup
{
    /// <summary>
    /// Registers the plugin's services. Order is int.MaxValue, so this startup runs after startups
    /// with lower order values.
    /// </summary>
    public class AddressAutocompleteStartup : INopStartup
    {
        /// <summary>
        /// Gets order of this startup configuration implementation
        /// </summary>
        public int Order => int.MaxValue;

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
        /// <param name="configuration">Configuration root of the application</param>
        public void ConfigureServices(IServiceCollection services, IConfiguration configuration)
        {
            // Registers MVC controllers so the plugin's admin controller can be discovered and
            // routed.
            services.AddControllers();
            // Scoped lifetime gives one admin service instance per request.
            services.AddScoped<IAddressAutocompleteAdminService, AddressAutocompleteAdminService>();
        }
    }
}
