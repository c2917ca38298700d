/*
 * Registers the invoice plugin's four services in the nopCommerce container when the app starts,
 * each as a scoped interface-to-implementation pair. The plugin adds nothing to the request
 * pipeline, since Configure is empty.
 */
using Fendalia.Plugin.Widget.Invoice.Interfaces;
using Fendalia.Plugin.Widget.Invoice.Services;
using Fendalia.Plugin.Widget.Invoice.Services.Interfaces;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Infrastructure;
using Nop.Services.Messages;

namespace Fendalia.Plugin.Widget.Invoice.Infrastructure;

public class InvoiceStartup : INopStartup
{
    public int Order => 1;

    public void Configure(IApplicationBuilder application)
    {
    }

    public void ConfigureServices(IServiceCollection services, IConfiguration configuration)
    {
        // Scoped lifetime gives one instance per request scope, so InvoiceService and the PDF
        // service it receives in its constructor belong to the same scope.
        services.AddScoped<IInvoicePdfService, InvoicePdfService>();

        services.AddScoped<IInvoiceFileService, InvoiceFileService>();
        services.AddScoped<IInvoiceService, InvoiceService>();
        services.AddScoped<IInvoiceConfigureService, InvoiceConfigureService>();
    }
}
