/*
 * Tests the Zboží.cz plugin through a running Shop. The areas covered are the admin Configure page
 * and its per-store saving, the XML product feed (read as field lists keyed by ITEM_ID), and the
 * Zboží.cz category picked on product and category edit pages. Also covered are the conversion
 * script plus the server-side conversion call on order completion, the footer retargeting script,
 * and the plugin's scheduled task and menu entry. Tests change state either through admin forms or
 * by editing entities directly via WithServicesAsync, then read pages or the feed. Conversion
 * checks compare the server's recorded list before and after a checkout.
 */
using System.Globalization;
using System.Net;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Catalog;
using Nop.Data;
using static Fendalia.Tests.HeurekaXmlFeedTests;

namespace Fendalia.Tests;

/// <summary>
/// 023: the Zboží.cz product feed, its settings per store, the Zboží.cz category on the admin product
/// and category pages (categories from the Zboží.cz stand-in), the conversion code and the
/// server-side conversion (sent to the stand-in) on the order-completed page, the retargeting code
/// in the footer, its scheduled task and admin menu entry.
/// </summary>
public class ZboziCzXmlFeedTests
{
    private const string Configure = "/Admin/ZboziCzXMLFeed/Configure";
    /// <summary>
    /// The path is the /zbozicz prefix plus the default endpoint name. A later test renames the
    /// endpoint and the path moves with it.
    /// </summary>
    private const string Feed = "/zbozicz/products/all";

    /// <summary>
    /// Every conversion uses establishment 123456, the id ConversionsAsync filters on. With testing
    /// true the conversion goes to the sandbox.
    /// </summary>
    private static Dictionary<string, string> Conversion(string privateKey = "zbozi-demo-private-key", bool testing = true) => new()
    {
        ["EnableZboziCzConversionTracking"] = "true", ["EstablishmentID"] = "123456", ["ZboziCzPrivateKey"] = privateKey,
        ["EnableTesting"] = testing ? "true" : "false"
    };

    /// <summary>
    /// The conversions the Zboží.cz stand-in has received for establishment 123456. Every shop's
    /// completed page sends one, but only this class's tests, which run one at a time, configure
    /// that establishment, so what a test adds is what follows the count taken before it.
    /// </summary>
    private static async Task<List<JsonNode>> ConversionsAsync()
    {
        // The server has to be running before its recorded conversions can be fetched.
        await OutsideServers.EnsureStartedAsync();
        using var client = new HttpClient();
        // Only this establishment's conversions are kept, so other classes' checkouts don't change
        // the counts.
        return JsonNode.Parse(await client.GetStringAsync(OutsideServers.Address + "/zbozi/conversions"))!.AsArray()
            .Select(c => c!).Where(c => (string?)c["establishmentId"] == "123456").ToList();
    }

    [Fact]
    public async Task Configure_saves_per_store_and_lists_delivery_dates_shipping_methods_and_zbozi_categories()
    {
        await using var shop = new Shop();
        await shop.UseStoreScopeOfFirstStoreAsync();
        // The Configure page loads its Zboží.cz category options from the server, so the server is
        // started before the page is fetched.
        await OutsideServers.EnsureStartedAsync();
        var admin = await shop.SignInAsync(Shop.AdminEmail, Shop.AdminPassword);
        var page = await admin.GetPageAsync(Configure);
        // The page tabulates delivery dates and shipping methods, and offers the fetched Zboží.cz
        // categories as options.
        Assert.Contains("<tr><td>3 dny</td><td>1</td></tr>", page);
        Assert.Contains("<tr><td>Osobní odběr</td><td>Vyzvednutí na prodejně v Praze</td><td>2</td></tr>", page);
        Assert.Contains("<option value=\"Sport | Outdoor | Čelovky\">", page);

        // Overrides save the feed switch and the establishment for store 1 only.
        await ConfigureAsync(shop, Configure, new()
        {
            ["EnableFeed"] = "false", ["EnableFeed_OverrideForStore"] = "true",
            ["EstablishmentID"] = "123456", ["EstablishmentID_OverrideForStore"] = "true"
        });
        page = await admin.GetPageAsync(Configure);
        Assert.Contains("value=\"123456\"", page);
        Assert.Matches("<input type=\"checkbox\" checked=\"checked\"[^>]* id=\"EstablishmentID_OverrideForStore\"", page);
        // The tests' requests reach store 1, where the feed is now off, so the feed path answers
        // 404.
        Assert.Equal(HttpStatusCode.NotFound, (await shop.Browse().GetAsync(Feed)).StatusCode);
        // The second store keeps the all-store settings, where the feed is still on and lists all
        // three products.
        Assert.Equal(3, (await FeedItemsAsync(SecondStoreGuest(shop), Feed)).Count);
    }

    [Fact]
    public async Task The_feed_lists_the_products_shown_alone_with_their_fields_in_the_configured_language_and_currency()
    {
        await using var shop = new Shop();
        // MaxCpc is posted with a decimal comma and appears in the feed as 4.20 with a point.
        // Prices and the currency follow the chosen EUR.
        await ConfigureAsync(shop, Configure, new()
        {
            ["SelectedFeedLanguage"] = "en", ["SelectedFeedCurrency"] = "EUR", ["MaxCpc"] = "4,2", ["DefaultCategoryName"] = "Sport | Outdoor"
        });
        var items = await FeedItemsAsync(shop.Browse(), Feed);
        Assert.Equal(new[]
        {
            "ITEM_ID=1", "PRODUCTNAME=Mountain backpack 30 l", "DESCRIPTION=Batoh s bederním pásem a pláštěnkou.",
            "URL=http://localhost:5000/horsky-batoh-30-l", "PRICE_VAT=75.60", "CURRENCY=EUR", "DELIVERY_DATE=0",
            "IMGURL=http://localhost/images/thumbs/0000001_0.png", "CATEGORYTEXT=Sport | Outdoor",
            "IMGURL_ALTERNATIVE=http://localhost/images/thumbs/0000003_0.png", "MANUFACTURER=Horalka", "MAX_CPC=4.20", "EAN=8594000000011"
        }, items["1"]);
        // No picture, no manufacturer; delivery "3 dny" matches none of Zboží.cz's ranges.
        Assert.Equal(new[]
        {
            "ITEM_ID=3", "PRODUCTNAME=Čelovka 300 lm", "DESCRIPTION=Čelovka s USB-C nabíjením.", "URL=http://localhost:5000/celovka-usb-c",
            "PRICE_VAT=25.96", "CURRENCY=EUR", "DELIVERY_DATE=-1", "IMGURL=", "CATEGORYTEXT=Sport | Outdoor", "MAX_CPC=4.20", "EAN=8594000000035"
        }, items["3"]);
        // The feed is also served at /xml/products/all, with identical fields for the same item.
        Assert.Equal(items["1"], (await FeedItemsAsync(shop.Browse(), "/xml/products/all"))["1"]);

        await shop.WithServicesAsync(async services =>
        {
            var products = services.GetRequiredService<IRepository<Product>>();
            var poles = await products.GetByIdAsync(2);
            // A product not visible individually drops out of the feed, which leaves items 1 and
            // 3.
            poles.VisibleIndividually = false;
            await products.UpdateAsync(poles);
        });
        Assert.Equal(new[] { "1", "3" }, (await FeedItemsAsync(shop.Browse(), Feed)).Keys);

        // "do 30" is dispatch within 30 days, not "do 3" (1–3 days).
        await shop.WithServicesAsync(async services =>
        {
            var deliveryDates = services.GetRequiredService<IRepository<global::Nop.Core.Domain.Shipping.DeliveryDate>>();
            var threeDays = await deliveryDates.GetByIdAsync(1);
            threeDays.Name = "Expedice do 30 dní";
            await deliveryDates.UpdateAsync(threeDays);
        });
        // Product 3 uses delivery date 1, so renaming that date moves its DELIVERY_DATE from -1 to
        // 30.
        Assert.Contains("DELIVERY_DATE=30", (await FeedItemsAsync(shop.Browse(), Feed))["3"]);
    }

    [Fact]
    public async Task The_feed_answers_404_when_turned_off_or_at_another_path()
    {
        await using var shop = new Shop();
        var guest = shop.Browse();
        Assert.Equal(3, (await FeedItemsAsync(guest, Feed)).Count);
        // Only the full path answers. Shorter prefixes of it give 404.
        Assert.Equal(HttpStatusCode.NotFound, (await guest.GetAsync("/zbozicz/products")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await guest.GetAsync("/zbozicz")).StatusCode);

        // Renaming the endpoint serves the feed under /zbozicz/ with the new name, and the old
        // path stops answering.
        await ConfigureAsync(shop, Configure, new() { ["FeedEndpointName"] = "export/zbozi.xml" });
        Assert.Equal(HttpStatusCode.NotFound, (await guest.GetAsync(Feed)).StatusCode);
        Assert.Equal(3, (await FeedItemsAsync(guest, "/zbozicz/export/zbozi.xml")).Count);

        await ConfigureAsync(shop, Configure, new() { ["EnableFeed"] = "false", ["FeedEndpointName"] = "export/zbozi.xml" });
        // With the feed off, even the renamed path answers 404.
        Assert.Equal(HttpStatusCode.NotFound, (await guest.GetAsync("/zbozicz/export/zbozi.xml")).StatusCode);
    }

    [Fact]
    public async Task The_zbozi_category_saved_on_the_admin_product_and_category_pages_goes_into_the_feed()
    {
        await using var shop = new Shop();
        // Posting no extra fields still returns the signed-in admin browser, which the edit pages
        // below need.
        var admin = await ConfigureAsync(shop, Configure, new());
        await SaveEditPageAsync(admin, "Product", 1, new() { ["ZboziCzCategory"] = "Sport | Outdoor | Batohy" });
        await SaveEditPageAsync(admin, "Category", 3, new() { ["ZboziCzCategory"] = "Sport | Outdoor | Čelovky" });

        var items = await FeedItemsAsync(shop.Browse(), Feed);
        // The product's own mapping from its edit page is written as its CATEGORYTEXT.
        Assert.Contains("CATEGORYTEXT=Sport | Outdoor | Batohy", items["1"]);
        Assert.Contains("CATEGORYTEXT=", items["2"]);
        // Product 3 has no mapping of its own, so it takes the one saved on category 3.
        Assert.Contains("CATEGORYTEXT=Sport | Outdoor | Čelovky", items["3"]);
        Assert.Contains("<option selected=\"selected\" value=\"Sport | Outdoor | Batohy\">", await admin.GetPageAsync("/Admin/Product/Edit/1"));
        Assert.Contains("<option selected=\"selected\" value=\"Sport | Outdoor | Čelovky\">", await admin.GetPageAsync("/Admin/Category/Edit/3"));
    }

    [Fact]
    public async Task The_category_text_is_the_products_own_else_the_deepest_mapped_category_else_the_default()
    {
        await using var shop = new Shop();
        var admin = await ConfigureAsync(shop, Configure, new() { ["DefaultCategoryName"] = "Dům a zahrada" });
        // Backpacks (category 2) sit under Outdoor (1): the backpack takes Outdoor's mapping, then its own category's.
        await SaveEditPageAsync(admin, "Category", 1, new() { ["ZboziCzCategory"] = "Sport | Outdoor" });
        var items = await FeedItemsAsync(shop.Browse(), Feed);
        Assert.Contains("CATEGORYTEXT=Sport | Outdoor", items["1"]);
        Assert.Contains("CATEGORYTEXT=Sport | Outdoor", items["2"]);
        // Nothing on product 3's category path is mapped, so the configured default name is used.
        Assert.Contains("CATEGORYTEXT=Dům a zahrada", items["3"]);

        await SaveEditPageAsync(admin, "Category", 2, new() { ["ZboziCzCategory"] = "Sport | Outdoor | Batohy" });
        await SaveEditPageAsync(admin, "Product", 2, new() { ["ZboziCzCategory"] = "Sport | Outdoor | Trekové hole" });
        items = await FeedItemsAsync(shop.Browse(), Feed);
        // Category 2 is deeper than Outdoor, so once it has a mapping of its own it wins for the
        // backpack.
        Assert.Contains("CATEGORYTEXT=Sport | Outdoor | Batohy", items["1"]);
        // Product 2's own mapping wins over every category mapping.
        Assert.Contains("CATEGORYTEXT=Sport | Outdoor | Trekové hole", items["2"]);
    }

    [Fact]
    public async Task The_completed_page_carries_the_conversion_code_and_the_order_goes_to_the_sandbox_conversion_api()
    {
        await using var shop = new Shop();
        await ConfigureAsync(shop, Configure, Conversion());
        // Counted before checkout, so Skip(before) leaves only this order's conversion.
        var before = (await ConversionsAsync()).Count;
        var (page, order) = await CheckoutAsync(shop);

        // The value is written with two decimals and a point whatever the culture, so 1234.5
        // becomes 1234.50.
        var total = order.OrderTotal.ToString("0.00", CultureInfo.InvariantCulture);
        // The script object is cut at its first closing brace and its whitespace collapsed to
        // single spaces before comparing. With testing on, zboziType is sandbox.
        Assert.Equal($"{{ zboziId: 123456, orderId: '{order.Id}', zboziType: 'sandbox', value: {total} }}",
            Regex.Replace(Regex.Match(page, "var conversionConf = (\\{[^}]*\\})").Groups[1].Value, "\\s+", " "));
        var sent = Assert.Single((await ConversionsAsync()).Skip(before));
        Assert.True((bool)sent["sandbox"]!);
        Assert.Equal(200, (int)sent["status"]!);
        Assert.Equal($$"""{"key":"zbozi-demo-private-key","testing":true,"orderId":"{{order.Id}}","email":"jan.novak@example.cz","cart":[{"id":"1","productName":"Horsk\u00FD batoh 30 l","unitPrice":1890.0,"amount":2}]}""",
            sent["body"]!.ToJsonString());
    }

    [Fact]
    public async Task The_conversion_goes_to_production_without_testing_and_a_refused_one_leaves_the_page_intact()
    {
        await using var shop = new Shop();
        await ConfigureAsync(shop, Configure, Conversion(testing: false));
        var before = (await ConversionsAsync()).Count;
        var (page, order) = await CheckoutAsync(shop);
        // With testing off, the page script switches to zboziType standard.
        Assert.Contains("zboziType: 'standard'", page);
        var sent = Assert.Single((await ConversionsAsync()).Skip(before));
        // The call also goes to production rather than the sandbox, and its body says testing is
        // false.
        Assert.False((bool)sent["sandbox"]!);
        Assert.False((bool)sent["body"]!["testing"]!);

        // This key is refused by the server, while testing stays at its default of true.
        await ConfigureAsync(shop, Configure, Conversion(privateKey: "wrong-key"));
        before = (await ConversionsAsync()).Count;
        (page, order) = await CheckoutAsync(shop);
        // Even though the call is refused, the completed page still shows the conversion script
        // and the success text.
        Assert.Contains($"orderId: '{order.Id}'", page);
        Assert.Contains("Your order has been successfully processed.", page);
        // The refused call is recorded on the server with status 403.
        Assert.Equal(403, (int)Assert.Single((await ConversionsAsync()).Skip(before))["status"]!);
    }

    [Fact]
    public async Task The_footer_carries_the_retargeting_code_when_it_is_on_with_an_id()
    {
        await using var shop = new Shop();
        Assert.DoesNotContain("zbozicz-retargeting", await shop.Browse().GetPageAsync("/"));
        // An id of 0 counts as no id, so the script stays out even though retargeting is on.
        await ConfigureAsync(shop, Configure, new() { ["EnableRetargeting"] = "true", ["RetargetingID"] = "0" });
        Assert.DoesNotContain("zbozicz-retargeting", await shop.Browse().GetPageAsync("/"));

        await ConfigureAsync(shop, Configure, new() { ["EnableRetargeting"] = "true", ["RetargetingID"] = "1234567" });
        var page = await shop.Browse().GetPageAsync("/trekove-hole");
        // The script must sit inside the footer on other pages too, carrying the configured id.
        Assert.Matches("<footer>[\\s\\S]*<script class=\"zbozicz-retargeting\">\\s*var retargetingConf = \\{ rtgId: 1234567 \\};", page);
    }

    [Fact]
    public async Task The_scheduled_task_runs_from_the_task_list_and_uninstall_removes_it()
    {
        await using var shop = new Shop();
        var admin = await shop.SignInAsync(Shop.AdminEmail, Shop.AdminPassword);
        // The feed task is started through the task list's RunNow form, using the id found by
        // class name.
        var run = await admin.PostFormAsync("/Admin/ScheduleTask/List", new() { ["id"] = await shop.TaskIdAsync("ZboziCzScheduledTask") }, "/Admin/ScheduleTask/RunNow");
        Assert.Contains("Zbozi.cz - generate feed periodically: done", await run.Content.ReadAsStringAsync());

        // Uninstalling through the plugin list's form must also remove the plugin's scheduled
        // task.
        await admin.PostFormAsync("/Admin/Plugin/List", new() { ["systemName"] = "Fendalia.Plugin.Misc.ZboziCzXMLFeed" }, "/Admin/Plugin/Uninstall");
        Assert.DoesNotContain("ZboziCzScheduledTask", await admin.GetPageAsync("/Admin/ScheduleTask/List"));
    }

    [Fact]
    public async Task The_admin_menu_entry_opens_the_configuration_page()
    {
        await using var shop = new Shop();
        // The server is started because the Configure page opened below takes its category options
        // from it.
        await OutsideServers.EnsureStartedAsync();
        var admin = await shop.SignInAsync(Shop.AdminEmail, Shop.AdminPassword);
        // The menu node with its icon and title must link first to the Configure page.
        Assert.Matches("<span class=\"fas fa-box-open\">Zboží.cz XML feed</span>\\s*<ul>\\s*<li[^>]*>\\s*<a href=\"/Admin/ZboziCzXMLFeed/Configure\"",
            await admin.GetPageAsync("/Admin"));
        // The page shows the feed's full address, built from the store URL and the default
        // endpoint path.
        Assert.Contains("<a id=\"FeedAddress\" href=\"http://localhost:5000/zbozicz/products/all\">", await admin.GetPageAsync(Configure));
    }
}
