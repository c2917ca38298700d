using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCustomers.Api.DTOs;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCustomers.Services.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;
namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCustomers.Services.Helpers
{
    /// <summary>
    /// Starts customer synchronization in the background and returns at once, so the caller never
    /// learns whether the job succeeded.
    /// </summary>
    public class CustomerContainerHelper
    {
        private readonly IServiceProvider _serviceProvider;
        public CustomerContainerHelper(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }
        public async Task<string> ProcessCustomers(EnvelopeCustomerDTO envelopeDTO)
        {
            // A fresh scope is needed because the request scope that created this helper may
            // already be disposed when the task runs; it is made before the task starts.
            var jobScope = _serviceProvider.CreateScope();
#pragma warning disable CS4014 // Because this call is not awaited, execution of the current method continues before the call is completed
            Task.Run(async () =>
            {
                using var scope = jobScope;
                // Exceptions from the job are logged here; nothing reaches the caller.
                try
                {
                    var syncService = scope.ServiceProvider.GetRequiredService<ISynchroCustomerJobService>();
                    await syncService.Execute(envelopeDTO);
                }
                catch (Exception ex)
                {
                    scope.ServiceProvider.GetService<ILogger<CustomerContainerHelper>>()?.LogError(ex, "Customer synchronization job failed.");
                }
            });
#pragma warning restore CS4014

            return "Files processing started.";
        }
    }
}
