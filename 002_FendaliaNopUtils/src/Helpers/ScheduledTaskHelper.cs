/*
 * Deletes a nopCommerce scheduled task by its type name, if such a task exists.
 */
using Nop.Core.Domain.ScheduleTasks;
using Nop.Services.ScheduleTasks;

namespace Fendalia.Nop.Utils.Helpers
{
    public static class ScheduledTaskHelper
    {
        public static async Task RemoveScheduledTaskAsync(
            IScheduleTaskService scheduleTaskService,
            string taskType)
        {
            ArgumentNullException.ThrowIfNull(scheduleTaskService);

            // A blank type or a task that is not found ends quietly, so removing a task that is
            // already gone does nothing.
            if (string.IsNullOrWhiteSpace(taskType))
                return;

            var task = await scheduleTaskService.GetTaskByTypeAsync(taskType);
            if (task == null)
                return;

            await scheduleTaskService.DeleteTaskAsync(task);
        }
    }
}
