/*
 * Registers the plugin's services with the nopCommerce container at startup; the empty Configure
 * adds no middleware.
 */
using Fendalia.Plugin.Misc.S5SynchroCore.Services;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Infrastructure;

namespace Fendalia.Plugin.Misc.S5SynchroCore.Infrastructure
{
    public class CreateApiRequestStartup : INopStartup
    {
        public int Order => 1;

        public void Configure(IApplicationBuilder application)
        {
        }

        public void ConfigureServices(IServiceCollection services, IConfiguration configuration)
        {
            // CreateApiRequest takes ApiCallerFactory in its constructor, so both registrations
            // are needed to resolve it.
            services.AddScoped<ICreateApiRequest, CreateApiRequest>();
            services.AddControllers();
            services.AddScoped<ApiCallerFactory>();
            // Registered so the filter can be resolved from the container together with its
            // IConfiguration dependency.
            services.AddScoped<Filters.BasicAuthFilter>();
        }
    }
}
