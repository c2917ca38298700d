using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationProducts.DTOs;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationProducts.Services
{
    public interface ISynchroProductJobService
    {
        string Execute(string endpointName);
        /// <summary>
        /// Imports products; files are imported separately.
        /// </summary>
        Task<bool> Execute(EnvelopeProductDTO products);
        Task<bool> ExecuteProductFiles(ProductFileDTO productFiles);
    }
}
