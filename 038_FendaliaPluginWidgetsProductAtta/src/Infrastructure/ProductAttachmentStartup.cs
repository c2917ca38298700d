using Fendalia.Nop.Utils.SynchronizationHandlerRegistry;
using Fendalia.Plugin.Widgets.ProductAttachments.InterPluginHandlers.Implementations;
using Fendalia.Plugin.Widgets.ProductAttachments.Services;
using Fendalia.Plugin.Widgets.ProductAttachments.Services.Implementations;
using Fendalia.Plugin.Widgets.ProductAttachments.Services.Interfaces;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Configuration;
using Nop.Core.Infrastructure;

namespace Fendalia.Plugin.Widgets.ProductAttachments.Infrastructure
{
    public class ProductAttachmentStartup : INopStartup
    {
        /// <summary>
        /// Startup order value; it decides where these registrations run relative to other
        /// startups.
        /// </summary>
        public int Order => 350;

        /// <summary>
        /// Konfigurace middleware - zde není třeba nic implementovat.
        /// </summary>
        public void Configure(IApplicationBuilder application)
        {
            // Middleware není pro tuto business logic potřeba.
        }

        /// <summary>
        /// Registrace služeb do DI kontejneru:
        /// - Hub synchronizace pro interní komunikaci mezi pluginy.
        /// - SynchronizationHandler a služby pro práci s přílohami.
        /// - Pokud FileSaveHubHandler hlásí povolené externí úložiště, použije se MinioProductAttachmentService,
        ///   jinak při povoleném Azure Blob úložišti AzureProductAttachmentService, jinak ProductAttachmentService.
        /// </summary>
        public void ConfigureServices(IServiceCollection services, IConfiguration configuration)
        {
            // Registrace hub transformace pro přílohy
            HubSynchronizationRegistry.Register("ProductAttachments", async (productId, data, sp) =>
            {
                // The handler is resolved from the provider passed in by the hub, not captured
                // here, so each dispatch gets its own scoped instance.
                var handler = sp.GetRequiredService<ProductAttachmentSynchroHandler>();
                await handler.ProcessAttachments(productId, data);
            });

            // Concrete services are registered so the factory below can resolve whichever backend
            // applies.
            services.AddScoped<ProductAttachmentSynchroHandler>();
            services.AddScoped<FileSaveHubHandler>();
            services.AddScoped<ProductAttachmentService>();
            services.AddScoped<MinioProductAttachmentService>();
            services.AddScoped<AzureProductAttachmentService>();

            services.AddScoped<IProductAttachmentService>(sp =>
            {
                var facade = sp.GetRequiredService<FileSaveHubHandler>();
                // This blocks on the hub query every time the scoped service is resolved, so
                // storage is chosen per scope, not once at startup.
                bool isExternalEnabled = facade.IsExternalFileStorageEnabledAsync().GetAwaiter().GetResult();

                if (isExternalEnabled)
                {
                    // External storage wins over Azure when both are on.
                    return sp.GetRequiredService<MinioProductAttachmentService>();
                }

                var azureBlobConfig = Singleton<AppSettings>.Instance.Get<AzureBlobConfig>();
                // A missing Azure section yields null and falls through to database storage.
                if (azureBlobConfig?.Enabled == true)
                {
                    return sp.GetRequiredService<AzureProductAttachmentService>();
                }

                return sp.GetRequiredService<ProductAttachmentService>();
            });
        }
    }
}
