/*
 * A task class that the plugin registers by its full type name; ExecuteAsync returns an already
 * completed task.
 */
using Nop.Services.ScheduleTasks;
using System.Threading.Tasks;

namespace Fendalia.Plugin.Misc.ZboziCzXMLFeed.Services
{
    public class ZboziCzScheduledTask : IScheduleTask
    {
        public Task ExecuteAsync()
        {
            return Task.CompletedTask;
        }
    }
}
