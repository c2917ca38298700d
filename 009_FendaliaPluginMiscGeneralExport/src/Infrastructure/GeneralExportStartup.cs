/*
 * Registers the feed service as a scoped dependency, one per request; Configure adds nothing to
 * the request pipeline.
 */
using Fendalia.Plugin.Misc.GeneralExport.Services;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Infrastructure;

namespace Fendalia.Plugin.Misc.GeneralExport.Infrastructure
{
    internal class GeneralExportStartup : INopStartup
    {
        public int Order => 1;

        public void Configure(IApplicationBuilder application) { }

        public void ConfigureServices(IServiceCollection services, IConfiguration configuration)
        {
            services.AddScoped<IGeneralFeedService, GeneralFeedService>();
        }
    }
}
