/*
 * A startup hook with Order 1 that nopCommerce runs at application start. Configure and
 * ConfigureServices are both empty, so it registers no services and adds no middleware.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Infrastructure;

namespace Fendalia.Plugin.Widget.InfraCore.Infrastructure.PluginStartup;

/// <summary>
/// Represents startup class for the plugin initial registration
/// </summary>
public class InfraCoreStartup : INopStartup
{
    public int Order => 1;

    public void Configure(IApplicationBuilder application)
    {
    }

    public void ConfigureServices(IServiceCollection services, IConfiguration configuration)
    {
    }
}
