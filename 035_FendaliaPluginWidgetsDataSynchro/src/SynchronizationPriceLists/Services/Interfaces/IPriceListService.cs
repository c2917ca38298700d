/*
 * Declares asynchronous processing of price lists from the same envelope type the price level
 * service takes, producing text.
 */
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationPriceLists.Api.DTOs;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationPriceLists.Services.Interfaces
{
    public interface IPriceListService
    {
        Task<string> ProcessPriceLists(PriceListEnvelopeDTO envelope);
    }
}
