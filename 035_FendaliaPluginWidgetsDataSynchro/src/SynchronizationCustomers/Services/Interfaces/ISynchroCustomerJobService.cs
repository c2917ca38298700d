/*
 * Declares two customer synchronization entry points: one takes an endpoint name and returns text,
 * the other imports an envelope asynchronously.
 */
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCustomers.Api.DTOs;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCustomers.Services.Interfaces
{
    public interface ISynchroCustomerJobService
    {
        string Execute(string endpointName);
        Task<bool> Execute(EnvelopeCustomerDTO customers);
    }
}
