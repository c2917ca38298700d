/*
 * Joins the platform's startup sequence at order 100 but registers no services and adds no
 * middleware, since both methods are empty.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Infrastructure;

namespace Fendalia.Plugin.Misc.SynchroScheduledTask.Services;
public class ScheduledTaskPluginStartup : INopStartup
{
    public int Order => 100;

    public void Configure(IApplicationBuilder application)
    {
    }

    public void ConfigureServices(IServiceCollection services, IConfiguration configuration)
    {
    }
}
