/*
 * Gives the SynchronizationTask table the prefixed name from ScheduledTaskPluginDefaults instead
 * of the class name, and renames no columns. Each property access builds a new dictionary.
 */
using Nop.Data.Mapping;
using Fendalia.Plugin.Misc.SynchroScheduledTask;
using Fendalia.Plugin.Misc.SynchroScheduledTask.Domain;

namespace Fendalia.Plugin.Misc.S5SynchroScheduledTask.Data;
public sealed class DataObjectNameCompatibility : INameCompatibility
{
    public Dictionary<Type, string> TableNames => new()
    {
        { typeof(SynchronizationTask), ScheduledTaskPluginDefaults.SynchronizationTaskCustomName }
    };
    public Dictionary<(Type, string), string> ColumnName => new()
    {
    };
}
