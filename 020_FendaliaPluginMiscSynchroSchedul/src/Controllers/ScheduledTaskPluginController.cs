/*
 * Serves the plugin's admin configuration page, where SynchronizationTask rows are listed, added,
 * edited and deleted directly through the repository. The GET Configure action loads every row
 * into a ConfigurationModel and renders the plugin's Configure view. Each POST action changes one
 * row, sets a success or error notification and redirects back to Configure, so the page is
 * rebuilt from the database after every change. The rows saved here are the ones ScheduledTaskTask
 * reads on each scheduler pass.
 */
using Fendalia.Plugin.Misc.SynchroScheduledTask.Domain;
using Fendalia.Plugin.Misc.SynchroScheduledTask.Models;
using Microsoft.AspNetCore.Mvc;
using Nop.Data;
using Nop.Services.Configuration;
using Nop.Services.Messages;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;

namespace Fendalia.Plugin.Misc.SynchroScheduledTask.Controllers;

/// <summary>
/// Placed in the admin area, and each POST must carry a valid antiforgery token.
/// </summary>
[AuthorizeAdmin(false)]
[Area(AreaNames.ADMIN)]
[AutoValidateAntiforgeryToken]
public class ScheduledTaskPluginController : BasePluginController
{
    #region Fields
    private readonly INotificationService _notificationService;
    private readonly IRepository<SynchronizationTask> _synchronizationTaskRepository;

    #endregion

    #region Ctor
    public ScheduledTaskPluginController(
        INotificationService notificationService,
        IRepository<SynchronizationTask> synchronizationTaskRepository)
    {
        _notificationService = notificationService;
        _synchronizationTaskRepository = synchronizationTaskRepository;
    }
    #endregion

    #region Methods

    public async Task<IActionResult> Configure()
    {
        // The whole table is loaded with no filter or paging. NewTask starts as the empty entity
        // created by the model's constructor, so the add form begins blank.
        var model = new ConfigurationModel
        {
            SynchronizationTasks = await _synchronizationTaskRepository.Table.ToListAsync()
        };
        // The view path is built from PluginPath, giving "~/Plugins/{assembly
        // name}/Views/Configure.cshtml".
        return View($"~{ScheduledTaskPluginDefaults.PluginPath}Views/Configure.cshtml", model);
    }

    [HttpPost]
    public async Task<IActionResult> Configure(ConfigurationModel model)
    {
        // The posted model carries only the form fields, so the list is reloaded before the page
        // is shown again with the entered values and validation errors.
        if (!ModelState.IsValid)
        {
            model.SynchronizationTasks = await _synchronizationTaskRepository.Table.ToListAsync();
            return View($"~{ScheduledTaskPluginDefaults.PluginPath}Views/Configure.cshtml", model);
        }

        var newTask = model.NewTask;
        // NewTask is inserted exactly as bound from the form, and any field the form does not post
        // keeps its default value.
        await _synchronizationTaskRepository.InsertAsync(newTask);
        _notificationService.SuccessNotification("Task Added");
        // Redirecting after the insert means a browser refresh reloads the GET page rather than
        // posting the task again.
        return RedirectToAction("Configure");
    }

    /// <summary>
    /// Updates an existing SynchronizationTask task.
    /// </summary>
    /// <returns>A task representing the asynchronous operation.</returns>
    [HttpPost]
    public async Task<IActionResult> EditTask(SynchronizationTask task, string startBeforeTime, string startAfterTime)
    {

        // On invalid input nothing is saved, and the user only sees an error notification on the
        // reloaded page.
        if (!ModelState.IsValid)
        {
            _notificationService.ErrorNotification("Error updating task");
            return RedirectToAction("Configure");
        }

        var existingTask = await _synchronizationTaskRepository.GetByIdAsync(task.Id);
        if (existingTask != null)
        {
            // Fields are copied one by one onto the stored row, so IsRunning, LastRunResult and
            // the two time limits keep their stored values unless they are set below.
            existingTask.TaskDisplayName = task.TaskDisplayName;
            existingTask.TaskName = task.TaskName;
            existingTask.TaskProvider = task.TaskProvider;
            existingTask.AssemblyName = task.AssemblyName;
            existingTask.ClassName = task.ClassName;
            existingTask.EndPointMethod = task.EndPointMethod;
            existingTask.Period = task.Period;
            existingTask.StartTime = task.StartTime;
            existingTask.Frequency = task.Frequency;
            existingTask.IsMondayEnabled = task.IsMondayEnabled;
            existingTask.IsTuesdayEnabled = task.IsTuesdayEnabled;
            existingTask.IsWednesdayEnabled = task.IsWednesdayEnabled;
            existingTask.IsThursdayEnabled = task.IsThursdayEnabled;
            existingTask.IsFridayEnabled = task.IsFridayEnabled;
            existingTask.IsSaturdayEnabled = task.IsSaturdayEnabled;
            existingTask.IsSundayEnabled = task.IsSundayEnabled;
            existingTask.TaskData = task.TaskData;
            existingTask.TaskEnabled = task.TaskEnabled;
            existingTask.TaskType = task.TaskType;

            // An empty or missing time string leaves the stored limit unchanged. ParseExact with
            // "HH:mm" accepts only a 24-hour time such as "07:30" and gives today's date at that
            // time; ScheduledTaskTask uses only the time of day. Any other format throws
            // FormatException, which this action does not catch.
            if (!string.IsNullOrEmpty(startBeforeTime))
            {
                existingTask.StartBefore = DateTime.ParseExact(startBeforeTime, "HH:mm", null);
            }
            if (!string.IsNullOrEmpty(startAfterTime))
            {
                existingTask.StartAfter = DateTime.ParseExact(startAfterTime, "HH:mm", null);
            }
            await _synchronizationTaskRepository.UpdateAsync(existingTask);
            _notificationService.SuccessNotification("Task updated");
        }
        else
        {
            _notificationService.ErrorNotification("Task not found");
        }
        return RedirectToAction("Configure");
    }

    /// <summary>
    /// Deletes the SynchronizationTask task.
    /// </summary>
    /// <param name="Id">The identifier of the task.</param>
    /// <returns>A task representing the asynchronous operation.</returns>
    [HttpPost]
    public async Task<IActionResult> DeleteTask(int Id)
    {
        // A row that no longer exists leads to the "Task not found" notification rather than an
        // exception.
        var task = await _synchronizationTaskRepository.GetByIdAsync(Id);
        if (task != null)
        {
            await _synchronizationTaskRepository.DeleteAsync(task);
            _notificationService.SuccessNotification("Task deleted");
        }
        else
        {
            _notificationService.ErrorNotification("Task not found");
        }
        return RedirectToAction("Configure");
    }

    #endregion
}
