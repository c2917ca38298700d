// Stand-in for the shop host's scheduled tasks.
using Nop.Core.Domain.ScheduleTasks;
using Nop.Data;

namespace Nop.Services.ScheduleTasks;

/// <summary>
/// A task the host runs on schedule or on the admin's Run now; ScheduleTask.Type names the class.
/// </summary>
public interface IScheduleTask
{
    Task ExecuteAsync();
}

public interface IScheduleTaskService
{
    Task<ScheduleTask> GetTaskByIdAsync(int taskId);
    Task<ScheduleTask> GetTaskByTypeAsync(string type);
    Task<IList<ScheduleTask>> GetAllTasksAsync(bool showHidden = false);
    Task InsertTaskAsync(ScheduleTask task);
    Task UpdateTaskAsync(ScheduleTask task);
    Task DeleteTaskAsync(ScheduleTask task);
}

public partial class ScheduleTaskService : IScheduleTaskService
{
    private readonly IRepository<ScheduleTask> _taskRepository;

    public ScheduleTaskService(IRepository<ScheduleTask> taskRepository)
    {
        _taskRepository = taskRepository;
    }

    public virtual Task<ScheduleTask> GetTaskByIdAsync(int taskId) => _taskRepository.GetByIdAsync(taskId);

    public virtual Task<ScheduleTask> GetTaskByTypeAsync(string type)
    {
        if (string.IsNullOrWhiteSpace(type))
            return Task.FromResult<ScheduleTask>(null!);
        return Task.FromResult(_taskRepository.Table.Where(t => t.Type == type).OrderByDescending(t => t.Id).FirstOrDefault()!);
    }

    public virtual Task<IList<ScheduleTask>> GetAllTasksAsync(bool showHidden = false) =>
        _taskRepository.GetAllAsync(query => query.Where(t => showHidden || t.Enabled).OrderByDescending(t => t.Seconds));

    public virtual Task InsertTaskAsync(ScheduleTask task) => _taskRepository.InsertAsync(task, false);

    public virtual Task UpdateTaskAsync(ScheduleTask task) => _taskRepository.UpdateAsync(task, false);

    public virtual Task DeleteTaskAsync(ScheduleTask task) => _taskRepository.DeleteAsync(task, false);
}
