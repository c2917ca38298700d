using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Configuration;
using Nop.Core.Infrastructure;
using Fendalia.Nop.Utils.SynchronizationHandlerRegistry;
using Fendalia.Plugin.Widgets.ProductAttachments.InterPluginHandlers.Implementations;
using Fendalia.Plugin.Widgets.ProductAttachments.Services.Implementations;
using Fendalia.Plugin.Widgets.ProductAttachments.Services;
using Fendalia.Plugin.Widgets.ProductAttachments.Services.Interfaces;
using System;

namespace Fendalia.Plugin.Widgets.ProductAttachments.Infrastructure.PluginStartup;

/// <summary>
/// Starts up the product attachments plugin, registering the synchronization handler
/// and the services required for attachment management
/// </summary>
public class ProductAttachmentStartup : INopStartup {
	/// <summary>
	/// Order of the plugin startup execution
	/// </summary>
	public int Order => 350;

	/// <summary>
	/// Configures the application middleware pipeline
	/// </summary>
	/// <param name="application">The application builder instance</param>
	public void Configure(IApplicationBuilder application) {

	}

	/// <summary>
	/// Configures services and registers the synchronization handler
	/// </summary>
	/// <param name="services">The service collection to register services in</param>
	/// <param name="configuration">The application configuration</param>
	public void ConfigureServices(IServiceCollection services, IConfiguration configuration) {
		// Регистрация обработчика для вкладки в карточке товара Fendalia Control Plane
		HubSynchronizationRegistry.Register("ProductAttachments", 
            async (productId, data, sp) => { 
		        // Resolved from the provider passed in by the hub at call time, not captured here,
		        // so each sync gets the handler of its own scope.
		        var handler = sp.GetRequiredService<ProductAttachmentSynchroHandler>();
		        await handler.ProcessAttachments(productId, data);
            });

		// The hub lambda above resolves this type, so it must stay registered or every
		// "ProductAttachments" sync fails at GetRequiredService.
		services.AddScoped<ProductAttachmentSynchroHandler>();
		services.AddScoped<FileSaveHubHandler>();

        services.AddScoped<ProductAttachmentService>();
		services.AddScoped<MinioProductAttachmentService>();
		services.AddScoped<AzureProductAttachmentService>();

		// Precedence is the external object store first, then Azure blob, then the database; with
		// both enabled, Azure is never chosen.
		services.AddScoped<IProductAttachmentService>(sp =>
		{
			// Использование блокирующего метода здесь допустимо, так как DI-контейнер требует синхронную фабрику
			bool isExternalStorage = sp.GetRequiredService<FileSaveHubHandler>().IsExternalFileStorageEnabledAsync().GetAwaiter().GetResult();
            // The check runs once per scope, so a settings change applies to the next request
            // rather than the current one.
            if (isExternalStorage)
            {
                return sp.GetRequiredService<MinioProductAttachmentService>();
            }

            // A missing AzureBlobConfig section counts as disabled, so the database service is the
            // fallback.
            var azureConfig = Singleton<AppSettings>.Instance.Get<AzureBlobConfig>();
            bool isAzureEnabled = azureConfig?.Enabled ?? false;
            if (isAzureEnabled)
            {
                return sp.GetRequiredService<AzureProductAttachmentService>();
            }

            return sp.GetRequiredService<ProductAttachmentService>();
	    });
    }
}
