using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCustomers.DTOs;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCustomers.Services
{
    public interface ISynchroCustomerJobService
    {
        /// <summary>
        /// Takes the name of the service endpoint to call.
        /// </summary>
        string Execute(string endpointName);
        /// <summary>
        /// Imports customers from one envelope; the result reports success.
        /// </summary>
        Task<bool> Execute(EnvelopeCustomerDTO customers);
    }
}
