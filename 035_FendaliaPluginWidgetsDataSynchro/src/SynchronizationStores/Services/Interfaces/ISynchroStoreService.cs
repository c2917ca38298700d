using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationStores.Api.DTOs;
using System.Threading.Tasks;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationStores.Services.Interfaces
{
    public interface ISynchroStoreService
    {
        /// <summary>
        /// Writes the stores of one envelope into the store extenders; returns a text result.
        /// </summary>
        Task<string> ProcessStores(EnvelopeStoreDTO envelopeStoreDTO);
    }
}
