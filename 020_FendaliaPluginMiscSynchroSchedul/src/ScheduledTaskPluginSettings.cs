/*
 * Hour and minute settings, both saved as 0 at install.
 */
using Nop.Core.Configuration;

namespace Fendalia.Plugin.Misc.SynchroScheduledTask;
public class ScheduledTaskPluginSettings : ISettings
{
    public int ScheduledHour { get; set; }
    public int ScheduledMinute { get; set; }
}
