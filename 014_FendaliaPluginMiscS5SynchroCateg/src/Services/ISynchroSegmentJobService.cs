/*
 * Declares the sync service, with one overload that takes an endpoint name and one that takes
 * segments.
 */
using Fendalia.Plugin.Misc.S5SynchroCategories.DTOs;

namespace Fendalia.Plugin.Misc.S5SynchroCategories.Services
{
    public interface ISynchroSegmentJobService
    {
        string Execute(string endpointName);
        Task<bool> Execute(IEnumerable<CategoryDTO> segments);
    }
}
