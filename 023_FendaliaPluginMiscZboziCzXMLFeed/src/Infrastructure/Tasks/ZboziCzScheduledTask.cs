/*
 * Schedule task type registered by its full name; ExecuteAsync completes immediately.
 */
using Nop.Services.ScheduleTasks;

namespace Fendalia.Plugin.Misc.ZboziCzXMLFeed.Infrastructure.Tasks;
public class ZboziCzScheduledTask : IScheduleTask
{
    public Task ExecuteAsync()
    {
        return Task.CompletedTask;
    }
}
