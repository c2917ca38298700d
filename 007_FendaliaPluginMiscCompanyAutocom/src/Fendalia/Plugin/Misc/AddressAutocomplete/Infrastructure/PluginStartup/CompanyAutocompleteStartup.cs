/*
 * Hooks the plugin into application startup by registering MVC controller services and binding the
 * admin settings service interface to its implementation, so the configuration controller can
 * receive it by injection.
 */
using Fendalia.Plugin.Misc.CompanyAutocomplete.Services.Implementations;
using Fendalia.Plugin.Misc.CompanyAutocomplete.Services.Interfaces;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Infrastructure;

namespace Fendalia.Plugin.Misc.AddressAutocomplete.Infrastructure.PluginStartup
{
    public class CompanyAutocompleteStartup : INopStartup
    {
        public int Order
        {
            get
            {
                // The largest possible order sorts this startup after any startup with a smaller
                // order.
                return int.MaxValue;
            }
        }
        public void Configure(IApplicationBuilder application)
        {
        }

        public void ConfigureServices(IServiceCollection services, IConfiguration configuration)
        {
            services.AddControllers();

            // Scoped lifetime gives each request its own service instance.
            services.AddScoped<ICompanyAutocompleteAdminService, CompanyAutocompleteAdminService>();

        }
    }
}
