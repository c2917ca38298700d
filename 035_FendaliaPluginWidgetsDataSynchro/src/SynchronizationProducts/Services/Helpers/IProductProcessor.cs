/*
 * Declares asynchronous processing of a product envelope that completes with a text result.
 */
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationProducts.Api.DTOs;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationProducts.Services.Helpers
{
    public interface IProductProcessor
    {
        Task<string> ProcessProducts(EnvelopeProductDTO envelope);
    }
}
