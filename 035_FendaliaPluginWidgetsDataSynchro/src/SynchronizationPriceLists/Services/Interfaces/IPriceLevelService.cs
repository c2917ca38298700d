/*
 * Declares asynchronous processing of price levels from the same envelope type the price list
 * service takes, producing text.
 */
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationPriceLists.Api.DTOs;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationPriceLists.Services.Interfaces
{
    public interface IPriceLevelService
    {
        Task<string> ProcessPriceLevels(PriceListEnvelopeDTO envelope);
    }
}
