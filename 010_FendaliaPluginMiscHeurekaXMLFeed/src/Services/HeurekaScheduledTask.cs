/*
 * Scheduled task type the plugin registers; ExecuteAsync returns an already completed task and
 * does no work.
 */
using System.Threading.Tasks;
using Nop.Services.ScheduleTasks;

namespace Fendalia.Plugin.Misc.HeurekaXMLFeed.Services
{
    public class HeurekaScheduledTask : IScheduleTask
    {
        public Task ExecuteAsync()
        {
            return Task.CompletedTask;
        }
    }
}
