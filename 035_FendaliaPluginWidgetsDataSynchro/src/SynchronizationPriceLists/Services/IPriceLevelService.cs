using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationPriceLists.DTOs;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationPriceLists.Services
{
    public interface IPriceLevelService
    {
        /// <summary>
        /// Returns a text result, not a success flag.
        /// </summary>
        Task<string> ProcessPriceLevels(PriceListEnvelopeDTO envelope);
    }
}
