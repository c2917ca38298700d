/*
 * Registers the plugin's services with the dependency container at startup, while the Configure
 * hook adds no middleware.
 */
using Fendalia.Plugin.Misc.PairingPaymentsCeskaSporitelna.Infrastructure.Tasks;
using Fendalia.Plugin.Misc.PairingPaymentsCeskaSporitelna.Services.Implementations;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Infrastructure;
using Fendalia.Plugin.Misc.PairingPaymentsCeskaSporitelna.Infrastructure.Data.Mapping;

namespace Fendalia.Plugin.Misc.PairingPaymentsCeskaSporitelna.Infrastructure.PluginStartup
{
    public class PaymentEmailConfirmationStartup : INopStartup
    {
        public int Order => 1;

        public void Configure(IApplicationBuilder application)
        {
        }

        /// <summary>
        /// Each service is scoped, so one instance is shared within a single scope.
        /// PaymentEmailConfirmationTask is registered so it can be resolved when the scheduler runs
        /// it, and MessageTemplateManager so the plugin class can receive it.
        /// </summary>
        public void ConfigureServices(IServiceCollection services, IConfiguration configuration)
        {
            services.AddScoped<EmailExtractorService>();
            services.AddScoped<OrderProcessorService>();
            services.AddScoped<EmailProcessorService>();
            services.AddScoped<PaymentEmailConfirmationTask>();
            services.AddScoped<PaymentNotifierService>();
            services.AddScoped<MessageTemplateManager>();
        }
    }
}
