using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCategories.Api.DTOs;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCategories.Services.Interfaces
{
    public interface ISynchroSegmentJobService
    {
        /// <summary>
        /// Imports the categories of one envelope.
        /// </summary>
        Task Execute(EnvelopeCategoryDTO envelopeCategory);
    }
}
