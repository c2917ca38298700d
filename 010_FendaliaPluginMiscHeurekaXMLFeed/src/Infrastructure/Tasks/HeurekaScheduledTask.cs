/*
 * Schedule task type registered by the plugin. ExecuteAsync returns an already completed task, so
 * a run performs no work.
 */
using Nop.Services.ScheduleTasks;

namespace Fendalia.Plugin.Misc.HeurekaXMLFeed.Infrastructure.Tasks;

public class HeurekaScheduledTask : IScheduleTask
{
	public Task ExecuteAsync()
	{
		return Task.CompletedTask;
	}
}
