/*
 * Runs the storefront search against the search cluster that OutsideServers starts, after the
 * admin has configured the part through its form. ConfigureAsync signs in as admin and posts the
 * whole settings form, then returns the admin browser. The tests then use that browser to build
 * the index (CreateAndIndex) and to read the figures on the configure page. SearchAsync reads the
 * product titles from the search results page as a guest would. Each test creates and disposes its
 * own Shop, and the order matters: configure first, then build the index, then search.
 */
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace Fendalia.Tests;

/// <summary>
/// 003: the storefront search goes through Elasticsearch (the stand-in in stubs/Outside) once the
/// admin has pointed the part at it and built the index.
/// </summary>
public class ElasticSearchTests
{
    /// <summary>
    /// Admin page of the part's settings; the tests also load this page before posting other admin
    /// actions to their own URLs.
    /// </summary>
    private const string Configure = "/Admin/ElasticFulltextSearch/Configure";

    /// <summary>
    /// Each call posts every field, so any setting not passed here or in more goes back to the
    /// values below. For example, a later call without RuleForMatching resets it to "0". The
    /// default searchType is "2".
    /// </summary>
    private static async Task<Browser> ConfigureAsync(Shop shop, bool searchActive, bool immediatelyUpdate = true, string searchType = "2", Dictionary<string, string>? more = null)
    {
        // The cluster must be listening before ServerAddress points at it.
        await OutsideServers.EnsureStartedAsync();
        var admin = await shop.SignInAsync(Shop.AdminEmail, Shop.AdminPassword);
        // Keeps whatever index name the form already shows, so repeated configures reuse the same
        // index.
        var indexName = Regex.Match(await admin.GetPageAsync(Configure), "name=\"IndexName\" value=\"([^\"]+)\"").Groups[1].Value;
        var form = new Dictionary<string, string>
        {
            ["SearchActive"] = searchActive ? "true" : "false", ["ServerAddress"] = OutsideServers.Address + "/elasticsearch",
            ["ImmediatelyUpdate"] = immediatelyUpdate ? "true" : "false", ["ResultLimit"] = "20", ["SearchType"] = searchType,
            ["RuleForMatching"] = "0", ["AuthType"] = "0", ["IndexName"] = indexName, ["Analyzer"] = "czech", ["Stemmer"] = "czech",
            ["StopWords"] = "czech"
        };
        // Entries in more overwrite the defaults above by key; a null more adds nothing.
        foreach (var (key, value) in more ?? new())
            form[key] = value;
        await admin.PostFormAsync(Configure, form);
        return admin;
    }

    /// <summary>
    /// The query is URL-escaped, and sid=true also searches descriptions. Returns the link texts of
    /// the product-title anchors in page order, or an empty list when none match.
    /// </summary>
    private static async Task<List<string>> SearchAsync(Browser browser, string query, bool descriptions = false) =>
        Regex.Matches(await browser.GetPageAsync("/search?q=" + Uri.EscapeDataString(query) + (descriptions ? "&sid=true" : "")), "class=\"product-title\"><a href=\"[^\"]*\">([^<]+)</a>")
            .Select(m => m.Groups[1].Value).ToList();

    /// <summary>
    /// Builds the index over the three catalog products and checks that the configure page reports
    /// 3. "batohy" (plural) and "cleovka" (swapped letters) each still find exactly one product.
    /// </summary>
    [Fact]
    public async Task Built_index_answers_the_storefront_search_with_fuzzy_matches_and_shows_its_figures()
    {
        await using var shop = new Shop();
        var admin = await ConfigureAsync(shop, searchActive: true);
        var built = await admin.PostFormAsync(Configure, new(), "/Admin/ElasticFulltextSearch/CreateAndIndex");
        Assert.Contains("Index byl vytvořen a produkty naindexovány.", await built.Content.ReadAsStringAsync());
        Assert.Contains("<td id=\"IndexedProductsCount\">3</td>", await admin.GetPageAsync(Configure));

        var guest = shop.Browse();
        Assert.Equal(new[] { "Horský batoh 30 l" }, await SearchAsync(guest, "batohy"));
        Assert.Equal(new[] { "Čelovka 300 lm" }, await SearchAsync(guest, "cleovka"));

        // Contains with the Must rule needs the keyword, in any of name, description and SKU.
        await ConfigureAsync(shop, searchActive: true, searchType: "1", more: new() { ["RuleForMatching"] = "1" });
        // Search type 1 with matching rule 1, and descriptions included, still returns only the
        // backpack for "batoh".
        Assert.Equal(new[] { "Horský batoh 30 l" }, await SearchAsync(guest, "batoh", descriptions: true));
    }

    /// <summary>
    /// Uses the same index for the storefront while the cluster's auth mode changes. Settings are
    /// posted first with no credentials (AuthType 0), then with user and password (AuthType 1),
    /// then with an API key (AuthType 2).
    /// </summary>
    [Fact]
    public async Task A_secured_cluster_is_reached_with_the_configured_user_or_api_key()
    {
        await using var shop = new Shop();
        var secured = new Dictionary<string, string> { ["ServerAddress"] = OutsideServers.Address + "/elasticsearch-secured" };
        // First without credentials, which the cluster turns away; the user set afterwards is used.
        var admin = await ConfigureAsync(shop, searchActive: true, more: secured);
        // Loads the configure page while the credentials are missing; nothing is asserted about
        // that page.
        await admin.GetPageAsync(Configure);

        // AuthType 1 sends UserName and Password; the index is built with them and searching
        // works.
        await ConfigureAsync(shop, searchActive: true, more: new(secured) { ["AuthType"] = "1", ["UserName"] = "elastic", ["Password"] = "fendalia-es" });
        await admin.PostFormAsync(Configure, new(), "/Admin/ElasticFulltextSearch/CreateAndIndex");
        Assert.Contains("<td id=\"IndexedProductsCount\">3</td>", await admin.GetPageAsync(Configure));
        Assert.Equal(new[] { "Horský batoh 30 l" }, await SearchAsync(shop.Browse(), "batohy"));

        // AuthType 2 switches to an API key without rebuilding; the index built above still
        // answers.
        await ConfigureAsync(shop, searchActive: true, more: new(secured) { ["AuthType"] = "2", ["ApiKey"] = "VnVqL7RME8ODHOReRG1rCISiD8h4rYsyhXOjXAmKWb5njCJhrem6on9bui==" });
        Assert.Equal(new[] { "Horský batoh 30 l" }, await SearchAsync(shop.Browse(), "batohy"));
    }

    /// <summary>
    /// Search type 0 with the czech analyzer: "trekove", typed without diacritics, must find
    /// "Trekové hole".
    /// </summary>
    [Fact]
    public async Task The_created_index_keeps_the_parts_analysis_so_a_plain_search_without_diacritics_finds_the_product()
    {
        await using var shop = new Shop();
        var admin = await ConfigureAsync(shop, searchActive: true, searchType: "0");
        await admin.PostFormAsync(Configure, new(), "/Admin/ElasticFulltextSearch/CreateAndIndex");
        Assert.Equal(new[] { "Trekové hole" }, await SearchAsync(shop.Browse(), "trekove"));
    }

    /// <summary>
    /// The index is built, but SearchActive is false, so the host's own search answers. The fuzzy
    /// "cleovka" finds nothing, while the exact substring "batoh" still finds the backpack.
    /// </summary>
    [Fact]
    public async Task With_the_search_turned_off_the_host_search_answers()
    {
        await using var shop = new Shop();
        var admin = await ConfigureAsync(shop, searchActive: false);
        await admin.PostFormAsync(Configure, new(), "/Admin/ElasticFulltextSearch/CreateAndIndex");

        var guest = shop.Browse();
        Assert.Empty(await SearchAsync(guest, "cleovka"));
        Assert.Equal(new[] { "Horský batoh 30 l" }, await SearchAsync(guest, "batoh"));
    }

    /// <summary>
    /// With ImmediatelyUpdate on, each create, rename and delete is visible to search at once. With
    /// it off, a new product appears only after the scheduled reindex task runs.
    /// </summary>
    [Fact]
    public async Task Product_changes_reach_the_index_at_once_or_with_the_reindex_task()
    {
        await using var shop = new Shop();
        var admin = await ConfigureAsync(shop, searchActive: true);
        await admin.PostFormAsync(Configure, new(), "/Admin/ElasticFulltextSearch/CreateAndIndex");
        var guest = shop.Browse();

        var created = await admin.PostFormAsync("/Admin/Product/Create", new() { ["Name"] = "Stan pro dva", ["Sku"] = "STAN-2", ["Price"] = "4990", ["Published"] = "true" });
        // The create post ends on the product's edit page; its path is reused for the edit and
        // delete posts, and its last segment is the product id.
        var editUrl = created.RequestMessage!.RequestUri!.AbsolutePath;
        Assert.Equal(new[] { "Stan pro dva" }, await SearchAsync(guest, "stan"));

        await admin.PostFormAsync(editUrl, new() { ["Id"] = editUrl.Split('/').Last(), ["Name"] = "Spacák zimní", ["Sku"] = "SPA-1", ["Price"] = "2490", ["Published"] = "true" });
        // After the rename, the old name "stan" must no longer match.
        Assert.Empty(await SearchAsync(guest, "stan"));
        Assert.Equal(new[] { "Spacák zimní" }, await SearchAsync(guest, "spacak"));

        await admin.PostFormAsync(editUrl, new() { ["id"] = editUrl.Split('/').Last() }, "/Admin/Product/Delete");
        Assert.Empty(await SearchAsync(guest, "spacak"));

        // Without immediate updates a new product waits for the scheduled reindex.
        await ConfigureAsync(shop, searchActive: true, immediatelyUpdate: false);
        // Created after ImmediatelyUpdate was turned off, so it must not be found until
        // ElasticIndexScheduledTask runs.
        await admin.PostFormAsync("/Admin/Product/Create", new() { ["Name"] = "Karimatka", ["Price"] = "590", ["Published"] = "true" });
        Assert.Empty(await SearchAsync(guest, "karimatka"));
        // RunNow is posted from the task list page with the task id looked up by name; the page
        // then reports ": done".
        var run = await admin.PostFormAsync("/Admin/ScheduleTask/List", new() { ["id"] = await shop.TaskIdAsync("ElasticIndexScheduledTask") }, "/Admin/ScheduleTask/RunNow");
        Assert.Contains(": done", await run.Content.ReadAsStringAsync());
        Assert.Equal(new[] { "Karimatka" }, await SearchAsync(guest, "karimatka"));
    }

    /// <summary>
    /// The marker script and highlight stylesheet are on the home page but not on /customer/info.
    /// CheckPurchasedProducts returns a purchase count for each posted name: 1 for the backpack
    /// this customer bought, 0 for a name never ordered.
    /// </summary>
    [Fact]
    public async Task The_marker_scripts_come_with_the_store_pages_and_the_customer_learns_what_was_bought()
    {
        await using var shop = new Shop();
        await ConfigureAsync(shop, searchActive: true);
        var customer = await shop.SignInAsync(Shop.CustomerEmail, Shop.CustomerPassword);
        var home = await customer.GetPageAsync("/");
        Assert.Contains("/Plugins/Fendalia.Plugin.Misc.ElasticFulltextSearch/Presentation/Scripts/ElasticSearch-marker.js", home);
        Assert.Contains("/Plugins/Fendalia.Plugin.Misc.ElasticFulltextSearch/Presentation/Style/elastic-highlight.css", home);
        Assert.DoesNotContain("ElasticSearch-marker.js", await customer.GetPageAsync("/customer/info"));

        var answer = await customer.PostJsonAsync("/ElasticMarker/CheckPurchasedProducts", new[] { "Horský batoh 30 l", "Stan pro dva" });
        // Each array item has a name and a count; the dictionary would throw if a name came back
        // twice.
        var items = answer.EnumerateArray().ToDictionary(i => i.GetProperty("name").GetString()!, i => i.GetProperty("count").GetInt32());
        Assert.Equal(1, items["Horský batoh 30 l"]);
        Assert.Equal(0, items["Stan pro dva"]);
    }
}
