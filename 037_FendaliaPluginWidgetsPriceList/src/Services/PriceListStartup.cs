/*
 * Registers the plugin's price list and price level services with the container at startup, each
 * scoped so one instance is shared within a request. It adds no middleware.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Infrastructure;
using System;

namespace Fendalia.Plugin.Widgets.PriceList.Services
{
    public class PriceListStartup : INopStartup
    {

        /// <summary>
        /// Int32.MaxValue places this startup after every startup with a lower Order value.
        /// </summary>
        public int Order => Int32.MaxValue;

        public void Configure(IApplicationBuilder application)
        {
        }
        public void ConfigureServices(IServiceCollection services, IConfiguration configuration)
        {
            services.AddScoped<IPriceListService, PriceListService>();
            services.AddScoped<IPriceLevelService, PriceLevelService>();
        }
    }
}
