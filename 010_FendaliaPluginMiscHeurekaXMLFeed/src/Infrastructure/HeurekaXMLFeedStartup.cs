/*
 * Registers HeurekaCategoryService as the scoped implementation of IHeurekaCategoryService. Order
 * 1 sets when this startup runs relative to others, and Configure adds nothing to the request
 * pipeline.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Infrastructure;
using Fendalia.Plugin.Misc.HeurekaXMLFeed.Services;

namespace Fendalia.Plugin.Misc.HeurekaXMLFeed.Infrastructure
{
    internal class HeurekaXMLFeedStartup : INopStartup
    {
        public int Order => 1;

        public void Configure(IApplicationBuilder application)
        {
        }

        public void ConfigureServices(IServiceCollection services, IConfiguration configuration)
        {
            services.AddScoped<IHeurekaCategoryService, HeurekaCategoryService>();
        }
    }
}
