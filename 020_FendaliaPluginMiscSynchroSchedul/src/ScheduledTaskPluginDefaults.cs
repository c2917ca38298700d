/*
 * Shared names and paths: the prefixed table name for SynchronizationTask, the plugin's system
 * name taken from this assembly's name, and the web path built from that name. It also holds the
 * name and type string used to register the schedule task.
 */
using Fendalia.Nop.Utils;
using System.Reflection;

namespace Fendalia.Plugin.Misc.SynchroScheduledTask;
public class ScheduledTaskPluginDefaults
{
    public static string SynchronizationTaskCustomName => FendaliaNopDefaults.FendaliaDataObjectPrefix + "_" + nameof(Domain.SynchronizationTask);
    public static string PluginSystemName => Assembly.GetExecutingAssembly().GetName().Name;
    public static string PluginPath { get => "/Plugins/" + PluginSystemName + "/"; }
    
    public static string ScheduledTaskPluginServiceType => "Fendalia.Plugin.Misc.SynchroScheduledTask.Services.ScheduledTaskTask";
    public static string ScheduledTaskPluginServiceName => "Fendalia Scheduled Task";
}
