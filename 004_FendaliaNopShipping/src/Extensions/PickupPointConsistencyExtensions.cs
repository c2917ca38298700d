using Fendalia.Nop.Shipping.Filters;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;

namespace Fendalia.Nop.Shipping.Extensions
{
    /// <summary>
    /// Extension methods for registering the ClearPickupAfterSelectShippingFilter.
    ///
    /// Usage (in plugin's ConfigureServices.cs):
    /// services.AddFendaliaPickupPointConsistencyFilter();
    ///
    /// Or in plugin's ConfigureNopServices.cs alternative manual style:
    /// services.AddScoped&lt;ClearPickupAfterSelectShippingFilter&gt;();
    /// services.Configure&lt;MvcOptions&gt;(o =&gt; o.Filters.AddService&lt;ClearPickupAfterSelectShippingFilter&gt;());
    ///
    /// This is a generic extension reusable across Fendalia shipping plugins.
    /// </summary>
    public static class PickupPointConsistencyExtensions
    {
        /// <summary>
        /// Registers the ClearPickupAfterSelectShippingFilter in the service collection
        /// and activates it in MVC filter pipeline.
        /// </summary>
        public static IServiceCollection AddFendaliaPickupPointConsistencyFilter(
            this IServiceCollection services)
        {
            // The filter is scoped so that it gets per-request services, and AddService resolves
            // it from the container on every request.
            services.AddScoped<ClearPickupAfterSelectShippingFilter>();
            services.Configure<MvcOptions>(o =>
            {
                // This filter is added globally, so it runs on every MVC action, and the filter
                // itself narrows the work to checkout shipping POSTs. Calling this method twice
                // adds the filter twice, but its per-request flag keeps the cleanup to one run.
                o.Filters.AddService<ClearPickupAfterSelectShippingFilter>();
            });
            return services;
        }
    }
}
