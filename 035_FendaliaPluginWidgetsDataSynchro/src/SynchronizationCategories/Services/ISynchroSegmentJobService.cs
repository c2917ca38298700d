using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCategories.DTOs;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCategories.Services
{
    public interface ISynchroSegmentJobService
    {
        /// <summary>
        /// Takes the name of the service endpoint to call.
        /// </summary>
        string Execute(string endpointName);
        /// <summary>
        /// Imports the given product groups; the result reports success.
        /// </summary>
        Task<bool> Execute(IEnumerable<CategoryDTO> segments);
    }
}
