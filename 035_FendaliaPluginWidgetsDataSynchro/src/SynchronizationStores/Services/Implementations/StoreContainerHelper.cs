using Fendalia.Nop.Utils.Logging;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationStores.Api.DTOs;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationStores.Services.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Threading.Tasks;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationStores.Services.Implementations
{
    public class StoreContainerHelper
    {
        private readonly IServiceProvider _serviceProvider;

        public StoreContainerHelper(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        /// <summary>
        /// Returns as soon as the job is queued, so the caller never learns whether the import
        /// succeeded; failures are only logged from inside the background task.
        /// </summary>
        public async Task<string> ProcessStores(EnvelopeStoreDTO envelopeStoreDTO)
        {
            var processLogger = new StaticLoggerHelper("SynchroStoreService");
            processLogger.LogInfo("Starting to process stores...");

            // The task is not awaited; a new scope is created, before the task starts, because the
            // request scope may already be disposed when the job runs, and scoped services such as
            // repositories must not outlive it.
            var jobScope = _serviceProvider.CreateScope();
            _ = Task.Run(async () =>
            {
                // vytvoříme nový scope pro background task
                using var scope = jobScope;
                try
                {
                    var jobLogger = new StaticLoggerHelper("SynchroStoreService");
                    jobLogger.LogInfo("Starting to process stores...");
                    var synchroResolver = scope.ServiceProvider.GetRequiredService<ISynchroStoreService>();
                    await synchroResolver.ProcessStores(envelopeStoreDTO);

                }
                catch (Exception ex)
                {
                    var logger = new StaticLoggerHelper("SynchroStoreService");
                    logger.LogError(ex.Message, ex);
                    // Resolving the logger from the job's own scope keeps the error path
                    // independent of the finished request.
                    scope.ServiceProvider.GetRequiredService<Logger>().LogError($"Error processing stores: {ex.Message}; {ex.StackTrace}");
                }
            });


            // a zároveň vrátíme success
            processLogger.LogInfo("Stores processing started.");
            return "Stores processing started.";
        }
    }
}
