/*
 * Swaps the platform's price calculation service for this plugin's price-list-based one during
 * dependency injection setup, and registers the price list and price level services as scoped
 * services. The existing registration is removed before the replacement is added, so later
 * resolutions get the plugin's implementation.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Infrastructure;
using Fendalia.Nop.Utils.CatalogHelper;
using System.Linq;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationPriceLists.Services
{
    public class PriceListStartup : INopStartup
    {
        /// <summary>
        /// The highest possible Order puts this startup after those with lower values, so the
        /// default price calculation registration is already present when it is looked for.
        /// </summary>
        public int Order => int.MaxValue;
        /// <summary>
        /// No middleware is added; this startup only registers services.
        /// </summary>
        public void Configure(IApplicationBuilder application)
        {

        }

        public void ConfigureServices(IServiceCollection services, IConfiguration configuration)
        {
            // Only the first matching descriptor is removed; when none exists, the replacement is
            // still registered.
            var priceCalculationService = services.FirstOrDefault(d => d.ServiceType == typeof(Nop.Services.Catalog.IPriceCalculationService));
            if(priceCalculationService != null) services.Remove(priceCalculationService);
            services.AddScoped<Nop.Services.Catalog.IPriceCalculationService, PriceListPriceCalculationService>();
            services.AddScoped<IPriceListService, PriceListService>();
            services.AddScoped<IPriceLevelService, PriceLevelService>();
        }
    }
}
