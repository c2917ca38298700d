/*
 * Declares an asynchronous import of products from an envelope that completes with a boolean
 * result.
 */
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationProducts.Api.DTOs;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationProducts.Services.Interfaces
{
    public interface ISynchroProductJobService
    {
        Task<bool> Execute(EnvelopeProductDTO products);
    }
}
