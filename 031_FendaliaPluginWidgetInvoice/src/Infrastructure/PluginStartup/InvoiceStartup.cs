/*
 * Registers the plugin's four invoice services with scoped lifetime, one instance per request
 * scope, so the controllers and the order event consumer can receive them by interface. It adds no
 * middleware.
 */
using Fendalia.Plugin.Widget.Invoice.Services.Implementations;
using Fendalia.Plugin.Widget.Invoice.Services.Interfaces;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Infrastructure;
using Nop.Services.Customers;

namespace Fendalia.Plugin.Widget.Invoice.Infrastructure.PluginStartup;

public class InvoiceStartup : global::Nop.Core.Infrastructure.INopStartup
{
    public void Configure(IApplicationBuilder application) { }

    public void ConfigureServices(IServiceCollection services, IConfiguration configuration)
    {
        services.AddScoped<IInvoicePdfService, InvoicePdfService>();
        services.AddScoped<IInvoiceFileService, InvoiceFileService>();
        services.AddScoped<IInvoiceService, InvoiceService>();
        services.AddScoped<IInvoiceConfigureService, InvoiceConfigureService>();
    }

    /// <summary>
    /// The value nopCommerce uses when ordering startup classes.
    /// </summary>
    public int Order => 1;
}
