/*
 * Runs a caller-supplied operation against a TService resolved from a fresh dependency-injection
 * scope on a thread-pool task, and returns before that operation finishes. The scope lives as long
 * as the task, so scoped services stay usable after the request that started the work has ended.
 * Exceptions are caught inside the task and written to two loggers instead of reaching the caller.
 */
using Fendalia.Nop.Utils.Logging;
using Microsoft.Extensions.DependencyInjection;
using Nop.Services.Logging;
using System;
using System.Threading.Tasks;

namespace Fendalia.Plugin.Widgets.DataSynchronization.Shared.Services.Implementations
{
    public class FireAndForgetTaskService<TService>
    {
        private readonly IServiceProvider _serviceProvider;

        public FireAndForgetTaskService(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        public async Task<string> EnqueueAsync(Func<TService, Task> action)
        {
             // Discarding the task means nothing awaits or observes it, so the catch block below
             // is the only place a failure surfaces.
             _ = Task.Run(async () =>
            {
                using var scope = _serviceProvider.CreateScope();
                try
                {
                    var service= scope.ServiceProvider.GetRequiredService<TService>();

                    await action(service);
                }
                catch (Exception ex)
                {
                    var _log = new StaticLoggerHelper(nameof(TService));
                    var _logger = scope.ServiceProvider.GetRequiredService<ILogger>();
                    _log.LogError("Task failed: ", ex);
                    await _logger.ErrorAsync("Task failed: " + ex.Message + "; " + ex.StackTrace);
                }
            });
            return "Background processing started.";
        }
    }
}
