/*
 * Registers AresLookupService as a typed HttpClient for IAresLookupService, so each resolved
 * instance gets a factory-made client with a 10-second timeout; no middleware is added.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Infrastructure;


using Fendalia.Plugin.Misc.Ares.Services.Implementations;
using Fendalia.Plugin.Misc.Ares.Services.Interfaces;

namespace Fendalia.Plugin.Misc.Ares.Infrastructure.PluginStartup;

public class AresStartup : INopStartup
{
    public int Order => 1;

    public void Configure(IApplicationBuilder application)
    {
    }

    public void ConfigureServices(IServiceCollection services, IConfiguration configuration)
    {

        services.AddHttpClient<IAresLookupService, AresLookupService>(static c =>
        {

            // A timeout raises an exception that LookupByIcoOrVatAsync turns into its
            // temporary-problem failure message.
            c.Timeout = TimeSpan.FromSeconds(10);
        });

    }
}
