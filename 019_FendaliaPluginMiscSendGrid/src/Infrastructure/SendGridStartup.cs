/*
 * Registers the plugin's services at startup; Configure adds no middleware.
 */
using Fendalia.Plugin.Misc.SendGrid.Services;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Infrastructure;
using Nop.Services.Messages;

namespace Fendalia.Plugin.Misc.SendGrid.Infrastructure;

public class SendGridStartup : INopStartup
{
    /// <summary>
    /// Runs after other startups, so this IEmailSender registration comes last and is the one
    /// resolved when a single sender is asked for.
    /// </summary>
    public int Order => int.MaxValue;
    public void Configure(IApplicationBuilder application)
    {
    }

    public void ConfigureServices(IServiceCollection services, IConfiguration configuration)
    {
        services.AddScoped<IEmailSender, SendGridService>();
        // Also resolvable by its concrete type.
        services.AddScoped<SendGridService>();
        services.AddScoped<ISendGridAdminService, SendGridAdminService>();
    }
}
