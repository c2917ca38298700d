/*
 * Tests the scheduled payment-pairing task against a real POP3 mailbox. DeliverExampleMessages
 * resets the mailbox and delivers the sample messages before the shop starts. The test configures
 * POP3 access, runs the task twice through the admin schedule page, and then reads orders, queued
 * e-mails and the plugin's processed-email records through DI.
 */
using System.Diagnostics;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.Payments;
using Nop.Data;
using Nop.Services.Orders;

namespace Fendalia.Tests;

/// <summary>
/// 013: bank payment e-mails read from the POP3 mailbox (dovecot, started by .ci/run) mark
/// orders paid; an amount that differs is reported by e-mail.
/// </summary>
public class PairingPaymentTests
{
    private const string Maildir = "/tmp/fendalia-mailbox/Maildir";

    private static void DeliverExampleMessages()
    {
        // Empties both the new and cur folders, so messages from an earlier run cannot be read
        // again.
        foreach (var folder in new[] { "new", "cur" })
        foreach (var file in Directory.GetFiles(Path.Combine(Maildir, folder)))
            File.Delete(file);
        var messages = Directory.GetFiles(Path.Combine(Shop.SolutionDirectory, "stubs", "Mailbox", "messages"), "*.eml");
        // Passes every .eml file as an argument to deliver.sh in a single bash process.
        using var deliver = Process.Start("bash", new[] { Path.Combine(Shop.SolutionDirectory, "stubs", "Mailbox", "deliver.sh") }.Concat(messages))!;
        deliver.WaitForExit();
        // A non-zero exit code means delivery failed, and the test stops before it can produce
        // misleading results.
        Assert.Equal(0, deliver.ExitCode);
    }

    [Fact]
    public async Task The_task_marks_the_matching_order_paid_and_reports_the_wrong_amount()
    {
        DeliverExampleMessages();
        await using var shop = new Shop();
        var admin = await shop.SignInAsync(Shop.AdminEmail, Shop.AdminPassword);
        var saved = await admin.PostFormAsync("/Admin/PaymentEmailConfirmation/Configure", new()
        {
            ["Pop3EmailServer"] = "127.0.0.1", ["Pop3Port"] = "1110", ["Pop3Username"] = "payments", ["Pop3Password"] = "payments",
            ["LoggingEmail"] = "admin@fendalia.local", ["SubjectFilter"] = "Příchozí platba", ["UseSSL"] = "false"
        });
        Assert.Contains("Nastavení pluginu bylo uloženo.", await saved.Content.ReadAsStringAsync());

        // The second run finds the same messages in the mailbox; none is processed or reported again.
        for (var i = 0; i < 2; i++)
        {
            // The task id is looked up by name, and RunNow is posted from the schedule task list
            // page.
            var run = await admin.PostFormAsync("/Admin/ScheduleTask/List", new() { ["id"] = await shop.TaskIdAsync("PaymentEmailConfirmationTask") }, "/Admin/ScheduleTask/RunNow");
            Assert.Contains("Payment Email Confirmation Processor: done", await run.Content.ReadAsStringAsync());
        }

        await shop.WithServicesAsync(async services =>
        {
            var orders = services.GetRequiredService<IOrderService>();
            Assert.Equal(PaymentStatus.Paid, (await orders.GetOrderByIdAsync(1)).PaymentStatus);
            Assert.Equal(PaymentStatus.Pending, (await orders.GetOrderByIdAsync(2)).PaymentStatus);
            var email = Assert.Single(services.GetRequiredService<IRepository<QueuedEmail>>().Table);
            Assert.Equal("admin@fendalia.local", email.To);
            // Only order 2 is reported: its expected total of 649,00 does not match the received
            // 600,00, so it stays Pending.
            Assert.Equal("Fendalia demo shop  Order payment mismatch for order 2", email.Subject);
            Assert.Contains("Expected: 649,00 Kč", email.Body);
            Assert.Contains("Received: 600,00 Kč", email.Body);
            // The plugin's ProcessedEmail type is found by name among the loaded assemblies. This
            // avoids a compile-time reference to the plugin.
            var type = AppDomain.CurrentDomain.GetAssemblies()
                .Select(a => a.GetType("Fendalia.Plugin.Misc.PairingPaymentsCeskaSporitelna.Core.Domain.ProcessedEmail")).First(t => t != null)!;
            var repository = services.GetRequiredService(typeof(IRepository<>).MakeGenericType(type));
            // Builds IRepository of that type, reads Table by reflection, relies on IQueryable
            // covariance to cast it to object, and reads each Uid dynamically.
            var uids = ((IQueryable<object>)repository.GetType().GetProperty("Table")!.GetValue(repository)!).ToList<dynamic>().Select(e => (string)e.Uid).ToList();
            // Equal to its Distinct form means no message Uid was recorded twice across the two
            // task runs.
            Assert.Equal(uids.Distinct(), uids);
        });
    }
}
