using Fendalia.Plugin.Widgets.AIDescriptionGenerator.Services.Implementations;
using Fendalia.Plugin.Widgets.AIDescriptionGenerator.Services.Interfaces;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Infrastructure;
namespace Fendalia.Plugin.Widgets.AIDescriptionGenerator.Infrastructure.PluginStartup;

public class AIDescriptionGeneratorStartup : INopStartup
{
    /// <summary>
    /// A high order makes these registrations run after most other startups.
    /// </summary>
    public int Order => 9998;

    public void Configure(IApplicationBuilder application)
    {
    }

    public void ConfigureServices(IServiceCollection services, IConfiguration configuration)
    {
        // Ensures controller services exist for the plugin's controller.
        services.AddControllers();
        // Registered as the concrete type because the controller depends on ApiCallerService
        // directly; a typed client, so it gets its HttpClient from the factory, named after the
        // plugin because another plugin's client is also called ApiCallerService.
        services.AddHttpClient<ApiCallerService>(AIDescriptionGeneratorDefaults.PluginSystemName);
        services.AddScoped<IAIDescriptionGeneratorAdminService, AIDescriptionGeneratorAdminService>();
    }
}
