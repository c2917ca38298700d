/*
 * Carries the rows shown on the configuration page and the blank entity that the add form binds
 * into. The constructor makes sure both are non-null before binding.
 */
using Fendalia.Plugin.Misc.SynchroScheduledTask.Domain;
using Nop.Web.Framework.Models;

namespace Fendalia.Plugin.Misc.SynchroScheduledTask.Models;
public record ConfigurationModel : BaseNopModel
{
    public IList<SynchronizationTask> SynchronizationTasks { get; set; }

    public SynchronizationTask NewTask { get; set; }

    public ConfigurationModel()
    {
        SynchronizationTasks = new List<SynchronizationTask>();
        NewTask = new SynchronizationTask();
    }
}
