/*
 * The helpers drive the synchronization grid through a signed-in admin. They add a row through
 * NewTask-prefixed fields, save a row through EditTask with a time window and weekdays, start the
 * program's own scheduling task with RunNow, and read the grid's last-result column back. The
 * tests assume that a fresh Shop numbers added tasks 1, 2 and so on in the order they were added.
 * Each run records its outcome in the last-result cell, and the assertions read it from there.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.RegularExpressions;
using Microsoft.Extensions.DependencyInjection;
using Nop.Data;

namespace Fendalia.Tests;

/// <summary>
/// 020: the synchronization tasks' admin grid and the 30-second task that runs each due task's
/// job, here 035's orders job posting the new orders to the ERP (stubs/Outside/Erp.cs). The job is
/// built from the program's container (EngineContext), which is process-wide.
/// </summary>
[Collection("Process-wide state")]
public class SynchroSchedulerTests
{
    private const string Configure = "/Admin/ScheduledTaskPlugin/Configure";

    private static Dictionary<string, string> OrdersJob(string endpoint, string folder = "Fendalia.Plugin.Widgets.DataSynchronization") => new()
    {
        ["TaskDisplayName"] = "Objednávky do ERP", ["TaskName"] = folder, ["TaskProvider"] = "Fendalia.Plugin.Widgets.DataSynchronization",
        ["AssemblyName"] = "Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationOrders.Services", ["ClassName"] = "Implementations.SynchroOrderJobService",
        ["EndPointMethod"] = endpoint, ["TaskEnabled"] = "true"
    };

    /// <summary>
    /// The NewTask prefix binds the fields to the grid's add-row form.
    /// </summary>
    private static async Task AddAsync(Browser admin, Dictionary<string, string> task) =>
        await admin.PostFormAsync(Configure, task.ToDictionary(f => "NewTask." + f.Key, f => f.Value));

    /// <summary>
    /// Saves the task's row of the grid with a time window and the given weekdays.
    /// </summary>
    private static async Task EditAsync(Browser admin, int id, Dictionary<string, string> task, string after, string before, params DayOfWeek[] days)
    {
        // Id selects the grid row to save. Weekdays not passed are simply not sent, so they end up
        // unchecked; passing Monday sends IsMondayEnabled=true.
        var fields = new Dictionary<string, string>(task) { ["Id"] = id.ToString(), ["startAfterTime"] = after, ["startBeforeTime"] = before, ["Frequency"] = "0" };
        foreach (var day in days)
            fields[$"Is{day}Enabled"] = "true";
        await admin.PostFormAsync(Configure, fields, "/Admin/ScheduledTaskPlugin/EditTask");
    }

    /// <summary>
    /// All seven DayOfWeek values, Sunday through Saturday.
    /// </summary>
    private static readonly DayOfWeek[] EveryDay = Enum.GetValues<DayOfWeek>();

    /// <summary>
    /// Finds the id of the scheduling task whose type ends in ".ScheduledTaskTask" and posts RunNow
    /// with the List page's token. The Shop starts with ScheduleTasks:Run off, so this post is what
    /// starts a run.
    /// </summary>
    private static async Task RunSchedulerAsync(Shop shop, Browser admin) =>
        await admin.PostFormAsync("/Admin/ScheduleTask/List", new() { ["id"] = await shop.TaskIdAsync("ScheduledTaskTask") }, "/Admin/ScheduleTask/RunNow");

    /// <summary>
    /// The grid's last-result column, row by row.
    /// </summary>
    private static async Task<List<string>> LastResultsAsync(Browser admin) =>
        Regex.Matches(await admin.GetPageAsync(Configure), "<td>(?:yes|no)</td>\\s*<td>([^<]*)</td>").Select(m => m.Groups[1].Value).ToList();

    [Fact]
    public async Task Tasks_are_added_edited_with_their_time_window_and_weekdays_and_deleted_in_the_grid()
    {
        await using var shop = new Shop();
        var admin = await shop.SignInAsync(Shop.AdminEmail, Shop.AdminPassword);
        Assert.Matches("<span class=\"fas fa-clock\">Synchronizační úlohy</span>\\s*<ul>\\s*<li[^>]*>\\s*<a href=\"/Admin/ScheduledTaskPlugin/Configure\"",
            await admin.GetPageAsync("/Admin"));
        await AddAsync(admin, OrdersJob("SaveOrders"));
        await EditAsync(admin, 1, OrdersJob("SaveOrders2"), "06:30", "18:00", DayOfWeek.Monday, DayOfWeek.Friday);
        var page = await admin.GetPageAsync(Configure);
        Assert.Contains("<td><input form=\"task-1\" name=\"EndPointMethod\" value=\"SaveOrders2\" /></td>", page);
        Assert.Contains("name=\"startAfterTime\" value=\"06:30\"", page);
        Assert.Contains("name=\"startBeforeTime\" value=\"18:00\"", page);
        // Only the two chosen days are checked, and they appear in grid order.
        Assert.Equal(new[] { "Monday", "Friday" }, Regex.Matches(page, "name=\"Is(\\w+)Enabled\" value=\"true\" checked=\"checked\"").Select(m => m.Groups[1].Value));

        await admin.PostFormAsync(Configure, new() { ["Id"] = "1" }, "/Admin/ScheduledTaskPlugin/DeleteTask");
        // The row's form id disappears once the row is deleted.
        Assert.DoesNotContain("task-1", await admin.GetPageAsync(Configure));
    }

    [Fact]
    public async Task A_due_orders_task_posts_the_new_orders_to_the_erp_and_keeps_the_erps_numbers()
    {
        await using var shop = new Shop();
        var admin = await ErpSynchronizationTests.ConfigureAsync(shop);
        var (horal, _) = await ErpSynchronizationTests.CustomersWithUnitsAsync(shop);
        var own = await ErpSynchronizationTests.OrderAsync(shop, horal, 1);
        var placedByRepresentative = await ErpSynchronizationTests.OrderAsync(shop, horal, 2, byRepresentative: true);
        var endpoint = "SaveOrders-" + Guid.NewGuid().ToString("N");
        await AddAsync(admin, OrdersJob(endpoint));
        await EditAsync(admin, 1, OrdersJob(endpoint), "00:00", "23:59", EveryDay);

        await RunSchedulerAsync(shop, admin);
        // Both orders are sent in one run: the customer's own order and the one placed by a
        // representative.
        Assert.StartsWith("Processed 2 orders.", Assert.Single(await LastResultsAsync(admin)));
        using var erp = new HttpClient();
        erp.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", "<base64-credentials>");
        var received = await erp.GetFromJsonAsync<JsonElement>($"{OutsideServers.Address}/erp/api/MS5Api/{endpoint}");
        // Order() sorts the tuples, so the comparison does not depend on the order in which the
        // ERP received them. Only the representative's order carries an OzErpID.
        Assert.Equal(new[] { (own, "C-100", (string?)null), (placedByRepresentative, "C-100", "OZ-1") },
            received.EnumerateArray().Select(o => (o.GetProperty("OrderID").GetInt32(), o.GetProperty("CustomerID").GetString(), o.GetProperty("OzErpID").GetString())).Order());
        // After the sync no order is still new, and every extender row holds an external id in the
        // OBJ-dddd-dddddd form.
        Assert.Empty(await ErpSynchronizationTests.NewOrdersAsync(shop));
        Assert.All(await ErpSynchronizationTests.RowsAsync(shop, "SynchronizationOrders.Core.Domain.OrderExtender"),
            e => Assert.Matches("^OBJ-\\d{4}-\\d{6}$", (string)e.ExternalID));
    }

    [Fact]
    public async Task Only_enabled_tasks_on_their_weekdays_and_in_their_window_run_and_a_missing_job_is_reported()
    {
        await using var shop = new Shop();
        var admin = await shop.SignInAsync(Shop.AdminEmail, Shop.AdminPassword);
        var missing = OrdersJob("SaveOrders", folder: "Fendalia.Plugin.Missing");
        // Four tasks: task 1 is enabled every day, task 2 is disabled, task 3 is enabled on every
        // day but today, and task 4 is never edited. Only task 1 should run.
        for (var i = 0; i < 4; i++)
            await AddAsync(admin, missing);
        await EditAsync(admin, 1, missing, "00:00", "23:59", EveryDay);
        await EditAsync(admin, 2, new(missing) { ["TaskEnabled"] = "false" }, "00:00", "23:59", EveryDay);
        await EditAsync(admin, 3, missing, "00:00", "23:59", EveryDay.Where(d => d != DateTime.Now.DayOfWeek).ToArray());

        await RunSchedulerAsync(shop, admin);
        var results = await LastResultsAsync(admin);
        Assert.Matches("^DLL file not found: .*/Plugins/Fendalia.Plugin.Missing/Fendalia.Plugin.Widgets.DataSynchronization.dll$", results[0]);
        // The rows that did not run keep an empty result.
        Assert.Equal(new[] { "", "", "" }, results.Skip(1));
    }

    [Fact]
    public async Task A_task_left_flagged_running_by_a_stop_mid_run_still_runs()
    {
        await using var shop = new Shop();
        var admin = await shop.SignInAsync(Shop.AdminEmail, Shop.AdminPassword);
        var missing = OrdersJob("SaveOrders", folder: "Fendalia.Plugin.Missing");
        await AddAsync(admin, missing);
        await EditAsync(admin, 1, missing, "00:00", "23:59", EveryDay);
        await shop.WithServicesAsync(async services =>
        {
            // The test project has no compile-time reference to the task type, so the type is
            // looked up by name among the loaded assemblies and its repository is used through
            // dynamic.
            var type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType("Fendalia.Plugin.Misc.SynchroScheduledTask.Domain.SynchronizationTask")).First(t => t != null)!;
            dynamic tasks = services.GetRequiredService(typeof(IRepository<>).MakeGenericType(type));
            dynamic task = await tasks.GetByIdAsync(1);
            task.IsRunning = true;
            await tasks.UpdateAsync(task);
        });

        await RunSchedulerAsync(shop, admin);
        Assert.StartsWith("DLL file not found: ", Assert.Single(await LastResultsAsync(admin)));
    }

    [Fact]
    public async Task When_the_erp_cannot_be_reached_the_orders_stay_new()
    {
        await using var shop = new Shop();
        var admin = await ErpSynchronizationTests.ConfigureAsync(shop);
        await admin.PostFormAsync("/Admin/DataSynchronization/Configure", new() { ["MS5ApiUrl"] = "http://127.0.0.1:9/erp/api/MS5Api", ["OrderSyncDays"] = "10" });
        var (horal, _) = await ErpSynchronizationTests.CustomersWithUnitsAsync(shop);
        var order = await ErpSynchronizationTests.OrderAsync(shop, horal, 1);
        await AddAsync(admin, OrdersJob("SaveOrders"));
        await EditAsync(admin, 1, OrdersJob("SaveOrders"), "00:00", "23:59", EveryDay);

        await RunSchedulerAsync(shop, admin);
        Assert.StartsWith("API response is null.", Assert.Single(await LastResultsAsync(admin)));
        Assert.Equal(new[] { order }, (await ErpSynchronizationTests.NewOrdersAsync(shop)).Select(o => o.Order));
    }
}
