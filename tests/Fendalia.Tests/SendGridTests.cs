/*
 * Tests that the shop's queued e-mails go out through SendGrid end to end. Each test starts its
 * own Shop, saves the plugin settings through the admin Configure form, queues an order e-mail by
 * completing a checkout and runs the send task by hand. It then reads back two things: the JSON
 * messages recorded by the server at OutsideServers.Address, and the shop's own database (queued
 * e-mails, log rows and stored settings). SendOrderEmailAsync chains these steps and returns only
 * the messages recorded during its own run, by counting the server's list before and skipping that
 * many after.
 */
using System.Text.Json.Nodes;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Logging;
using Nop.Core.Domain.Messages;
using Nop.Data;
using Nop.Services.Common;
using Nop.Services.Configuration;

namespace Fendalia.Tests;

/// <summary>
/// 019: the shop's queued e-mails sent through the SendGrid API (its stand-in), to the recipient or
/// in test mode to the test addresses, with the settings of the store it is sent from; failures logged
/// and the e-mail left queued for another try; the admin page per store.
/// </summary>
public class SendGridTests
{
    /// <summary>
    /// This page both shows and saves the settings: PostFormAsync first reads it for its
    /// antiforgery token, then posts back to it.
    /// </summary>
    private const string Configure = "/Admin/SendGrid/Configure";

    /// <summary>
    /// The messages the SendGrid stand-in has accepted so far.
    /// </summary>
    private static async Task<List<JsonNode>> AcceptedAsync()
    {
        // The server must be up before its list can be read, so every caller can use this helper
        // first, whatever the order of the tests.
        await OutsideServers.EnsureStartedAsync();
        using var client = new HttpClient();
        // The list keeps growing across every shop in the run, so callers compare counts instead
        // of expecting it to be empty.
        return JsonNode.Parse(await client.GetStringAsync(OutsideServers.Address + "/sendgrid/messages"))!.AsArray().Select(m => m!).ToList();
    }

    /// <summary>
    /// Saves the settings, places the customer's order (which queues its e-mail) and runs "Send
    /// emails"; checks whether the e-mail counts as sent and returns the messages the stand-in
    /// accepted meanwhile. Only this class's tests, which run one at a time, send through the stand-in.
    /// </summary>
    private static async Task<List<JsonNode>> SendOrderEmailAsync(Shop shop, Dictionary<string, string> settings, bool sent = true)
    {
        // The count is taken before anything is queued, so the result is whatever was appended
        // after it: 5 before and 6 after leaves exactly the one new message.
        var before = (await AcceptedAsync()).Count;
        var admin = await shop.SignInAsync(Shop.AdminEmail, Shop.AdminPassword);
        // Asserting the saved notice makes sure the settings are stored before the e-mail is
        // queued and sent.
        Assert.Contains("Nastavení pluginu bylo uloženo.", await (await admin.PostFormAsync(Configure, settings)).Content.ReadAsStringAsync());
        // Completing an order as the customer with the QR payment method queues the single order
        // e-mail that is checked below.
        var customer = await QRPaymentTests.ToPaymentMethodAsync(shop);
        await QRPaymentTests.ConfirmAsync(customer, "Fendalia.Plugin.Payments.QRPayment");
        // Shop turns scheduled tasks off (ScheduleTasks:Run is false), so the send task is started
        // through the task list's RunNow form, using the task id found by its class name.
        var run = await admin.PostFormAsync("/Admin/ScheduleTask/List", new() { ["id"] = await shop.TaskIdAsync("QueuedMessagesSendTask") }, "/Admin/ScheduleTask/RunNow");
        Assert.Contains("Send emails: done", await run.Content.ReadAsStringAsync());
        await shop.WithServicesAsync(services =>
        {
            // Exactly one e-mail may be queued. SentOnUtc being set means it was sent; null means
            // it stays queued for another try.
            Assert.Equal(sent, Assert.Single(services.GetRequiredService<IRepository<QueuedEmail>>().Table).SentOnUtc != null);
            return Task.CompletedTask;
        });
        return (await AcceptedAsync()).Skip(before).ToList();
    }

    /// <summary>
    /// Both logs are turned on so that the success and error rows can be asserted. The flags are
    /// posted as the form text true or false.
    /// </summary>
    private static Dictionary<string, string> Settings(string apiKey = "SG.fendalia-test-key", bool test = false, string testEmail = "") => new()
    {
        ["ApiKey"] = apiKey, ["SuccessLogEnabled"] = "true", ["ErrorLogEnabled"] = "true", ["IsTest"] = test ? "true" : "false", ["TestEmail"] = testEmail
    };

    private static async Task<List<Log>> LogAsync(Shop shop, LogLevel level)
    {
        var entries = new List<Log>();
        await shop.WithServicesAsync(services =>
        {
            // The log table stores the level as an int, so the filter compares against the enum's
            // numeric value.
            entries = services.GetRequiredService<IRepository<Log>>().Table.Where(l => l.LogLevelId == (int)level).ToList();
            return Task.CompletedTask;
        });
        // The list is filled inside the scoped step and is only returned after that scope has
        // closed.
        return entries;
    }

    [Fact]
    public async Task The_order_email_goes_out_through_SendGrid_to_the_customer_and_is_logged()
    {
        await using var shop = new Shop();
        // Default settings send normally, so exactly one message reaches the server. It is read in
        // SendGrid's JSON shape: from, personalizations holding to and subject, and a content
        // array whose second entry carries the body checked here.
        var message = Assert.Single(await SendOrderEmailAsync(shop, Settings()));
        Assert.Equal("obchod@fendalia.local", (string?)message["from"]!["email"]);
        var to = Assert.Single(Assert.Single(message["personalizations"]!.AsArray())!["to"]!.AsArray())!;
        Assert.Equal(("jan.novak@example.cz", "Jan Novák"), ((string?)to["email"], (string?)to["name"]));
        Assert.Equal("Objednávka č. 3 přijata", (string?)message["personalizations"]![0]!["subject"]);
        Assert.Contains("děkujeme za objednávku č. 3", (string?)message["content"]![1]!["value"]);
        // With success logging on, an Information row names the recipient and the HTTP status the
        // API answered with.
        Assert.Contains(await LogAsync(shop, LogLevel.Information), l => l.ShortMessage.StartsWith("E-mail sent successfully to jan.novak@example.cz") && l.ShortMessage.Contains("Status code: Accepted"));

        // A queued e-mail's reply-to address and attached file go with it.
        var file = Path.GetTempFileName();
        // The file gets known content so that the attachment's Base64 can be compared below.
        await File.WriteAllTextAsync(file, "faktura");
        await shop.WithServicesAsync(async services =>
        {
            var queue = services.GetRequiredService<IRepository<QueuedEmail>>();
            // Single() holds because only the order e-mail is queued at this point. Its sender,
            // recipient and account are copied so that the new e-mail goes out the same way.
            var sent = queue.Table.Single();
            await queue.InsertAsync(new QueuedEmail
            {
                From = sent.From, To = sent.To, ToName = sent.ToName, ReplyTo = "podpora@fendalia.local", Subject = "Faktura", Body = "<p>Faktura</p>",
                AttachmentFilePath = file, AttachmentFileName = "faktura.pdf", EmailAccountId = sent.EmailAccountId, CreatedOnUtc = DateTime.UtcNow
            });
        });
        var admin = await shop.SignInAsync(Shop.AdminEmail, Shop.AdminPassword);
        // Only the newly inserted e-mail is still unsent, so this run sends just that one, and it
        // ends up last in the server's list.
        await admin.PostFormAsync("/Admin/ScheduleTask/List", new() { ["id"] = await shop.TaskIdAsync("QueuedMessagesSendTask") }, "/Admin/ScheduleTask/RunNow");
        var invoice = (await AcceptedAsync()).Last();
        Assert.Equal("podpora@fendalia.local", (string?)invoice["reply_to"]?["email"]);
        // When no attachments are present this yields an empty array, so Assert.Single fails on
        // the count rather than on a null.
        var attachment = Assert.Single(invoice["attachments"]?.AsArray() ?? []);
        // The content must be the Base64 of the file's bytes, so the file itself is sent, not its
        // path.
        Assert.Equal(("faktura.pdf", Convert.ToBase64String("faktura"u8.ToArray())), ((string?)attachment!["filename"], (string?)attachment["content"]));
    }

    [Fact]
    public async Task In_test_mode_the_email_goes_to_each_test_address_with_the_test_subject()
    {
        await using var shop = new Shop();
        // The test addresses are separated by a semicolon and a space. Each becomes its own
        // personalization with one recipient, in the order given.
        var message = Assert.Single(await SendOrderEmailAsync(shop, Settings(test: true, testEmail: "test1@fendalia.local; test2@fendalia.local")));
        // In test mode the subject sits at the top level of the message rather than inside a
        // personalization.
        Assert.Equal("Testovací e-mail", (string?)message["subject"]);
        Assert.Equal(new[] { "test1@fendalia.local", "test2@fendalia.local" },
            message["personalizations"]!.AsArray().Select(p => (string?)Assert.Single(p!["to"]!.AsArray())!["email"]));
    }

    [Fact]
    public async Task A_refused_key_is_logged_and_the_email_stays_queued()
    {
        await using var shop = new Shop();
        // With a key the server rejects, nothing is recorded there and the e-mail remains unsent.
        Assert.Empty(await SendOrderEmailAsync(shop, Settings(apiKey: "SG.wrong"), sent: false));
        // The filtered Assert.Single demands exactly one such error row, so the failure is logged
        // once, not once per attempt.
        var error = Assert.Single(await LogAsync(shop, LogLevel.Error), l => l.ShortMessage.StartsWith("Unsuccessful attempt"));
        Assert.StartsWith("Unsuccessful attempt to send email to jan.novak@example.cz", error.ShortMessage);
        Assert.Contains("Status code: Unauthorized", error.ShortMessage);
        Assert.Contains("The provided authorization grant is invalid", error.ShortMessage);
    }

    [Fact]
    public async Task Without_an_api_key_the_email_stays_queued()
    {
        await using var shop = new Shop();
        // An empty key also fails the send, leaving the e-mail queued and an error row logged.
        Assert.Empty(await SendOrderEmailAsync(shop, Settings(apiKey: ""), sent: false));
        Assert.Contains(await LogAsync(shop, LogLevel.Error), l => l.ShortMessage.StartsWith("Unsuccessful attempt to send email to jan.novak@example.cz"));
    }

    [Fact]
    public async Task The_email_goes_with_the_settings_of_the_store_it_is_sent_from_not_of_the_admin_scope()
    {
        await using var shop = new Shop();
        await shop.UseStoreScopeOfFirstStoreAsync();
        // Adds an _OverrideForStore=true field for every setting, so ApiKey also posts
        // ApiKey_OverrideForStore. The form then saves each value for the store in scope instead
        // of for all stores.
        static Dictionary<string, string> ForStore(Dictionary<string, string> settings) =>
            settings.Concat(settings.Keys.Select(key => KeyValuePair.Create(key + "_OverrideForStore", "true"))).ToDictionary();
        var admin = await shop.SignInAsync(Shop.AdminEmail, Shop.AdminPassword);
        // These normal-mode settings are saved for store 1, the store the order below is placed
        // in.
        await admin.PostFormAsync(Configure, ForStore(Settings()));
        // The administrator turns to the second store and puts it in test mode.
        await shop.WithServicesAsync(async services => await services.GetRequiredService<IGenericAttributeService>().SaveAttributeAsync(
            await services.GetRequiredService<IRepository<Customer>>().GetByIdAsync(1), "AdminAreaStoreScopeConfiguration", 2));
        // The scope is now store 2, so the test-mode settings land on store 2. The order still
        // comes from store 1 and must go to the customer, not the test address.
        var message = Assert.Single(await SendOrderEmailAsync(shop, ForStore(Settings(test: true, testEmail: "test@fendalia.local"))));
        Assert.Equal("jan.novak@example.cz", (string?)message["personalizations"]![0]!["to"]![0]!["email"]);
    }

    [Fact]
    public async Task The_menu_leads_to_the_page_which_keeps_the_settings_per_store()
    {
        await using var shop = new Shop();
        await shop.UseStoreScopeOfFirstStoreAsync();
        var admin = await shop.SignInAsync(Shop.AdminEmail, Shop.AdminPassword);
        // The plugin's menu node must carry its icon and title, and its first child link must lead
        // to the Configure page.
        Assert.Matches("data-system-name=\"Fendalia.Plugin.Misc.SendGrid\">\\s*<span class=\"fas fa-paper-plane\">SendGrid</span>\\s*<ul>\\s*<li[^>]*>\\s*" +
                       "<a href=\"/Admin/SendGrid/Configure\"", await admin.GetPageAsync("/Admin"));

        // Only ApiKey and TestEmail carry an override. IsTest is posted without one, and
        // SuccessLogEnabled is left out entirely.
        await admin.PostFormAsync(Configure, new()
        {
            ["ApiKey"] = "SG.store-key", ["ApiKey_OverrideForStore"] = "true", ["IsTest"] = "true", ["TestEmail"] = "test@fendalia.local",
            ["TestEmail_OverrideForStore"] = "true", ["ErrorLogEnabled"] = "true"
        });
        var page = await admin.GetPageAsync(Configure);
        Assert.Contains("value=\"SG.store-key\"", page);
        // The override checkbox reflects that a store-1 value exists for TestEmail.
        Assert.Matches("<input type=\"checkbox\" checked=\"checked\"[^>]* id=\"TestEmail_OverrideForStore\"", page);
        // Because IsTest was posted without its override, its override checkbox stays unchecked.
        Assert.DoesNotMatch("checked=\"checked\"[^>]* id=\"IsTest_OverrideForStore\"", page);
        await shop.WithServicesAsync(async services =>
        {
            var settings = services.GetRequiredService<ISettingService>();
            // The default is none rather than an empty string, so a missing row can be told apart
            // from one stored empty.
            Task<string> ValueAsync(string property, int storeId) => settings.GetSettingByKeyAsync("SendGridSettings." + property, "none", storeId);
            // Store id 0 holds the values for all stores, which remain at their defaults. The
            // posted IsTest true did not reach them.
            Assert.Equal(("", "False"), (await ValueAsync("ApiKey", 0), await ValueAsync("IsTest", 0)));
            // Overridden fields get store-1 rows. IsTest, posted without its override, has no
            // store-1 row at all.
            Assert.Equal(("SG.store-key", "test@fendalia.local", "none"), (await ValueAsync("ApiKey", 1), await ValueAsync("TestEmail", 1), await ValueAsync("IsTest", 1)));
        });
    }
}
