/*
 * Registers the plugin's services in the container. Order is int.MaxValue, so this startup runs
 * after the others, and its IEmailSender registration comes last, which is the one the container
 * resolves for a single IEmailSender.
 */
using Fendalia.Plugin.Misc.SendGrid.Services;
using Fendalia.Plugin.Misc.SendGrid.Services.Implementations;
using Fendalia.Plugin.Misc.SendGrid.Services.Interfaces;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Infrastructure;
using Nop.Services.Messages;

namespace Fendalia.Plugin.Misc.SendGrid.Infrastructure.PluginStartup;

public class SendGridStartup : INopStartup
{
    public int Order => int.MaxValue;

    public void Configure(IApplicationBuilder application)
    {
    }

    public void ConfigureServices(IServiceCollection services, IConfiguration configuration)
    {
        services.AddScoped<IEmailSender, SendGridService>();
        // The concrete class is registered on its own so it can also be injected by type. This is
        // a separate scoped registration from the IEmailSender mapping, so the two resolve to
        // different instances within one scope.
        services.AddScoped<SendGridService>();
        services.AddScoped<ISendGridAdminService, SendGridAdminService>();
    }
}
