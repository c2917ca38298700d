/*
 * Runs on each pass of the platform scheduler and decides which SynchronizationTask rows to run
 * now. A row runs when it is enabled, the current local time lies between its StartAfter and
 * StartBefore times, today's weekday is enabled, and no other pass in this process still holds its
 * id. Each chosen row is flagged running and saved, run through OpenAssemblyAndRun, and saved
 * again with its result. It is then released and saved with the flag cleared. Rows are handled one
 * at a time, since each run is awaited before the next row is checked.
 */
using System.Collections.Concurrent;
using System.Reflection;
using Fendalia.Plugin.Misc.SynchroScheduledTask.Domain;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Nop.Data;
using Nop.Services.Logging;
using Nop.Services.ScheduleTasks;

namespace Fendalia.Plugin.Misc.SynchroScheduledTask.Services;

public class ScheduledTaskTask : IScheduleTask
{
    private readonly IRepository<SynchronizationTask> _synchronizationTaskRepository;
    private readonly ILogger _logger;
    /// <summary>
    /// Used only to find the content root when building DLL paths.
    /// </summary>
    private readonly IWebHostEnvironment _webHostEnvironment;
    // Ids of the tasks a run in this process has started and not finished; a row flagged running
    // that none of them holds was left so by a stop mid-run and counts as free
    private static readonly ConcurrentDictionary<int, bool> _runningTaskIds = new();

    public ScheduledTaskTask(IWebHostEnvironment webHostEnvironment, IRepository<SynchronizationTask>
synchronizationTaskRepository, ILogger logger)
    {
        _webHostEnvironment = webHostEnvironment;
        _synchronizationTaskRepository = synchronizationTaskRepository;
        _logger = logger;
    }

    public async Task ExecuteAsync()
    {
        var executor = new OpenAssemblyAndRun();

        var synchronizationTasks = await _synchronizationTaskRepository.Table.ToListAsync();
        // Filter tasks that are not running in this process and are enabled
        var filteredSynchronizationTasks = new List<SynchronizationTask>();

        foreach (var task in synchronizationTasks)
        {
            try
            {
                // TryAdd comes last, so the id is claimed only after the other checks pass. If
                // another pass already holds the id, TryAdd returns false and the row is skipped
                // this time.
                if (task.TaskEnabled && CanRun(task) && _runningTaskIds.TryAdd(task.Id, true))
                {
                    // The list records which rows this pass claimed, so the finally block releases
                    // only those ids.
                    filteredSynchronizationTasks.Add(task);

                    // Example: TaskName "Sync" and TaskProvider "Sync.Core" give {content
                    // root}/Plugins/Sync/Sync.Core.dll. AssemblyName "Sync.Core.Jobs" with
                    // ClassName "Runner" gives the type "Sync.Core.Jobs.Runner". The method called
                    // is always Execute(string).
                    var assemblyPath = Path.Combine(_webHostEnvironment.ContentRootPath, "Plugins", task.TaskName);
                    var assemblyName = task.TaskProvider;
                    var assemblyFile = Path.Combine(assemblyPath, task.TaskProvider + ".dll");
                    var className = task.AssemblyName + '.' + task.ClassName;
                    var methodName = "Execute";

                    task.IsRunning = true;
                    // The start stamp uses local time formatted by the current culture.
                    task.LastRunResult = $"Started {DateTime.Now}";
                    // Update before running to prevent overlapping execution
                    _synchronizationTaskRepository.Update(task);


                    // Run the task asynchronously
                    await Task.Factory.StartNew(() =>
                    {
                        // The lambda runs synchronously inside StartNew, and awaiting it waits for
                        // the whole run, so the finally block below sees the finished result.
                        try
                        {
                            var result =
executor.Execute(assemblyFile, assemblyName, className, methodName, task.EndPointMethod);
                            // Any return value is stored as text; for example, an int 5 becomes
                            // "5", and a null result stores a fixed message. Error messages from
                            // OpenAssemblyAndRun arrive here as ordinary results.
                            task.LastRunResult = result?.ToString() ?? "Execution completed with no result.";
                            _synchronizationTaskRepository.Update(task);
                            _logger.Information($"Task '{task.TaskName}' executed successfully. Result: {task.LastRunResult}");
                        }
                        catch (Exception ex)
                        {
                            // Since OpenAssemblyAndRun returns its failures as text, this path
                            // catches errors from saving or logging.
                            _logger.Error($"Error executing task '{task.TaskName}': {ex.Message}", ex);
                            task.LastRunResult = ex.Message;
                            _synchronizationTaskRepository.Update(task);
                        }

                    });
                }
            }
            catch (Exception ex)
            {
                // Errors before the run, such as Path.Combine rejecting a null TaskName, are
                // logged with the stack trace and stored on the row.
                _logger.Error($"Error initializing task '{task.TaskName}': {ex.StackTrace}", ex);
                task.LastRunResult = ex.Message;
                _synchronizationTaskRepository.Update(task);
            }
            finally
            {
                // Runs on success and failure alike, so a claimed id is released and the row is
                // saved with IsRunning false. A row that failed the checks is left untouched.
                if (filteredSynchronizationTasks.Contains(task))
                {
                    _runningTaskIds.TryRemove(task.Id, out _);
                    task.IsRunning = false;
                    _synchronizationTaskRepository.Update(task);
                }
            }

        }

    }

    private bool CanRun(SynchronizationTask task)
    {
        // Local time is used for both the window check and the weekday check.
        var now = DateTime.Now;

        // Example: with StartAfter 08:00 and StartBefore 18:00, a Tuesday at 09:30 passes the
        // window check and then runs only if IsTuesdayEnabled is true. At 18:01 the method returns
        // false at once. Both limits are inclusive.
        bool canRun = false;

        // Check the date and time range
        if (task.StartBefore.TimeOfDay >= now.TimeOfDay && task.StartAfter.TimeOfDay <= now.TimeOfDay)
        {
            canRun = true;
        }
        else
        {
            return canRun;
        }

        // Check the day of the week
        var today = now.DayOfWeek;
        var enabledDaysOfWeek = GetDayOfWeekEnum(task);
        // A row with no weekday enabled gets an empty list and never runs.
        canRun = enabledDaysOfWeek.Contains(today);

        return canRun;
    }

    /// <summary>
    /// Maps the seven flags to DayOfWeek values from Monday to Sunday; the order does not matter to
    /// the Contains check.
    /// </summary>
    private List<DayOfWeek> GetDayOfWeekEnum(SynchronizationTask task)
    {
        List<DayOfWeek> weekDays = [];

        if (task.IsMondayEnabled)
            weekDays.Add(DayOfWeek.Monday);
        if (task.IsTuesdayEnabled)
            weekDays.Add(DayOfWeek.Tuesday);
        if (task.IsWednesdayEnabled)
            weekDays.Add(DayOfWeek.Wednesday);
        if (task.IsThursdayEnabled)
            weekDays.Add(DayOfWeek.Thursday);
        if (task.IsFridayEnabled)
            weekDays.Add(DayOfWeek.Friday);
        if (task.IsSaturdayEnabled)
            weekDays.Add(DayOfWeek.Saturday);
        if (task.IsSundayEnabled)
            weekDays.Add(DayOfWeek.Sunday);
        return weekDays;
    }


}
