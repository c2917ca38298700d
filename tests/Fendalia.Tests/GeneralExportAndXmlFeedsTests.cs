/*
 * Tests three feed features over HTTP on an in-process host: the general XML export, the per-store
 * XML feed, and admin-defined feeds that may apply an XSLT. The static Feeds class holds what they
 * share: requests whose host names the store, XML parsing into per-product lookups, and direct
 * repository writes that add stores and products before a request. Each test builds its own Shop,
 * so product ids 1 to 3 and the first store are the same in every test. Settings change through
 * admin forms, and the public feed URLs are then read back to see the effect.
 */
using System.Net;
using System.Xml.Linq;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Stores;
using Nop.Data;
using Nop.Services.Stores;

namespace Fendalia.Tests;

/// <summary>
/// Fetching a public feed as a robot does, from the store that the request's host names.
/// </summary>
internal static class Feeds
{
    /// <summary>
    /// Adds the store second.local and sells the trekking poles (product 2) there only.
    /// </summary>
    public static async Task LimitPolesToASecondStoreAsync(Shop shop)
    {
        // The new store must become store 2, since the mapping below names store id 2 directly.
        await AddStoreAsync(shop, "http://second.local/");
        await shop.WithServicesAsync(async services =>
        {
            var products = services.GetRequiredService<IRepository<Product>>();
            var poles = await products.GetByIdAsync(2);
            // The flag and the mapping together limit the product; the tests then expect the poles
            // only in store 2's feeds.
            poles.LimitedToStores = true;
            await products.UpdateAsync(poles);
            await services.GetRequiredService<IStoreMappingService>().InsertStoreMappingAsync(poles, 2);
        });
    }

    public static async Task<(HttpStatusCode Status, string Body)> GetAsync(Shop shop, string path, string host = "localhost")
    {
        // The base address sets the request's host, which names the store; no credentials are
        // sent, so the feed is fetched as an anonymous visitor.
        var response = await shop.CreateClient(new WebApplicationFactoryClientOptions { BaseAddress = new Uri($"http://{host}/") }).GetAsync(path);
        // No status is asserted, so callers can check 404 and 500 answers.
        return (response.StatusCode, await response.Content.ReadAsStringAsync());
    }

    public static async Task<XElement> XmlAsync(Shop shop, string path, string host = "localhost")
    {
        var (status, body) = await GetAsync(shop, path, host);
        // A non-OK status fails here, before a body that may be an error page is parsed.
        Assert.Equal(HttpStatusCode.OK, status);
        return XElement.Parse(body);
    }

    /// <summary>
    /// The &lt;product&gt; elements of an &lt;eshop&gt; feed by itemId, each as element name -> texts.
    /// </summary>
    public static Dictionary<string, ILookup<string, string>> Products(XElement eshop) =>
        eshop.Elements("product").ToDictionary(p => p.Element("itemId")!.Value, p => p.Elements().ToLookup(e => e.Name.LocalName, e => e.Value));

    /// <summary>
    /// All products go straight into the repository within one services scope, before any feed
    /// request.
    /// </summary>
    public static Task AddProductsAsync(Shop shop, params Product[] products) => shop.WithServicesAsync(async services =>
    {
        foreach (var product in products)
            await services.GetRequiredService<IRepository<Product>>().InsertAsync(product);
    });

    /// <summary>
    /// The store's name is its URL, and it gets language 1.
    /// </summary>
    public static Task AddStoreAsync(Shop shop, string url) => shop.WithServicesAsync(services =>
        services.GetRequiredService<IRepository<Store>>().InsertAsync(new Store { Name = url, Url = url, DefaultLanguageId = 1, DisplayOrder = 3 }));

    /// <summary>
    /// Products that no feed lists: unpublished, deleted, not visible on their own, grouped.
    /// </summary>
    public static Product[] LeftOut() =>
    [
        new() { Name = "Nezveřejněný", Sku = "X-1", Price = 10, Published = false },
        new() { Name = "Smazaný", Sku = "X-2", Price = 10, Published = true, Deleted = true },
        new() { Name = "Skrytý", Sku = "X-3", Price = 10, Published = true, VisibleIndividually = false },
        new() { Name = "Sada", Sku = "X-4", Price = 10, Published = true, ProductType = ProductType.GroupedProduct }
    ];
}

/// <summary>
/// 009: the general XML export at /GeneralExport/{FeedAddress}, set per store in the admin area.
/// </summary>
public class GeneralExportTests
{
    private const string Configure = "/Admin/GeneralExport/Configure";

    [Fact]
    public async Task The_menu_entry_opens_the_configuration_which_moves_and_switches_off_the_feed_of_one_store()
    {
        await using var shop = new Shop();
        // The first store's scope is set before signing in, so the overrides saved below apply to
        // that store, which localhost names.
        await shop.UseStoreScopeOfFirstStoreAsync();
        var admin = await shop.SignInAsync(Shop.AdminEmail, Shop.AdminPassword);
        var menu = await admin.GetPageAsync("/Admin");
        Assert.Contains("<span class=\"fas fa-file-export\">Obecný XML export</span>", menu);
        Assert.Contains($"<a href=\"{Configure}\" class=\"fas fa-cog\">Konfigurace</a>", menu);
        // The form starts with the default address feeds/products.
        Assert.Contains("value=\"feeds/products\"", await admin.GetPageAsync(Configure));

        // The address is saved as an override for the first store only: localhost moves to the new
        // address and loses the old one, while second.local still answers at the default.
        var saved = await (await admin.PostFormAsync(Configure, new()
        {
            ["FeedAddress"] = "export/zbozi", ["FeedAddress_OverrideForStore"] = "true", ["EnableFeed"] = "true"
        })).Content.ReadAsStringAsync();
        Assert.Contains("Nastavení pluginu bylo uloženo.", saved);
        Assert.Contains("value=\"export/zbozi\"", saved);
        Assert.Equal(HttpStatusCode.OK, (await Feeds.GetAsync(shop, "/GeneralExport/export/zbozi")).Status);
        Assert.Equal(HttpStatusCode.NotFound, (await Feeds.GetAsync(shop, "/GeneralExport/feeds/products")).Status);
        Assert.Equal(HttpStatusCode.OK, (await Feeds.GetAsync(shop, "/GeneralExport/feeds/products", "second.local")).Status);

        // The address and its override are posted again so that only EnableFeed changes; disabling
        // it with an override turns off the first store's feed and leaves second.local's.
        await admin.PostFormAsync(Configure, new()
        {
            ["FeedAddress"] = "export/zbozi", ["FeedAddress_OverrideForStore"] = "true", ["EnableFeed"] = "false", ["EnableFeed_OverrideForStore"] = "true"
        });
        Assert.Equal(HttpStatusCode.NotFound, (await Feeds.GetAsync(shop, "/GeneralExport/export/zbozi")).Status);
        Assert.Equal(HttpStatusCode.OK, (await Feeds.GetAsync(shop, "/GeneralExport/feeds/products", "second.local")).Status);
    }

    [Fact]
    public async Task The_feed_lists_each_product_with_its_texts_prices_in_CZK_and_EUR_delivery_picture_maker_codes_and_category_paths()
    {
        await using var shop = new Shop();
        var products = Feeds.Products(await Feeds.XmlAsync(shop, "/GeneralExport/feeds/products"));

        Assert.Equal(["1", "2", "3"], products.Keys);
        var backpack = products["1"];
        Assert.Equal("Horský batoh 30 l", backpack["name"].Single());
        Assert.Equal("Lehký batoh na jednodenní túry.", backpack["shortDescription"].Single());
        Assert.Equal("<p>Batoh s bederním pásem a pláštěnkou.</p>", backpack["htmlDescription"].Single());
        Assert.Equal("http://localhost:5000/horsky-batoh-30-l", backpack["url"].Single());
        // At 25 CZK to the euro the prices agree: 1890.00 / 25 = 75.60. Both are written with two
        // decimals.
        Assert.Equal("1890.00", backpack["priceVat"].Single());
        Assert.Equal("75.60", backpack["priceEurVat"].Single());
        // Here the in-stock backpack reports 1 day, while the /feed variant below reports 0 for
        // the same product.
        Assert.Equal("1", backpack["deliveryInDays"].Single());
        Assert.Equal("Skladem", backpack["deliveryText"].Single());
        // The product url carries port 5000 and the picture url has none; both forms are expected
        // as they are.
        Assert.Equal("http://localhost/images/thumbs/0000001_0.png", backpack["imgUrl"].Single());
        Assert.Equal("Horalka", backpack["manufacturer"].Single());
        Assert.Equal("BAT-30", backpack["sku"].Single());
        Assert.Equal("8594000000011", backpack["ean"].Single());
        Assert.Equal("Outdoor | Batohy", backpack["categoryText"].Single());

        // The headlamp: a "3 dny" delivery date, no picture, no manufacturer.
        var headlamp = products["3"];
        Assert.Equal(("3", "3 dny"), (headlamp["deliveryInDays"].Single(), headlamp["deliveryText"].Single()));
        Assert.Equal("http://localhost/images/thumbs/default-image_0.png", headlamp["imgUrl"].Single());
        // The manufacturer element is present but empty, unlike ean, which is left out when there
        // is no GTIN.
        Assert.Equal("", headlamp["manufacturer"].Single());

        // Only the exact configured address answers; a prefix of it or another path under
        // /GeneralExport gives 404.
        Assert.Equal(HttpStatusCode.NotFound, (await Feeds.GetAsync(shop, "/GeneralExport/feeds")).Status);
        Assert.Equal(HttpStatusCode.NotFound, (await Feeds.GetAsync(shop, "/GeneralExport/Feed")).Status);
    }

    [Fact]
    public async Task Hidden_and_grouped_products_are_left_out_and_a_product_without_GTIN_has_no_ean()
    {
        await using var shop = new Shop();
        // The four left-out products and a plain tent go in together, so the count of 4 below is
        // the three seeded products plus the tent.
        await Feeds.AddProductsAsync(shop, [.. Feeds.LeftOut(), new() { Name = "Stan", Sku = "STAN-2", Price = 4990, Published = true }]);

        var products = Feeds.Products(await Feeds.XmlAsync(shop, "/GeneralExport/feeds/products"));
        var tent = Assert.Single(products.Values, p => p["name"].Single() == "Stan");
        Assert.Equal(4, products.Count);
        // The lookup gives an empty sequence for a missing element, so this checks that no ean
        // element is written at all.
        Assert.Empty(tent["ean"]);
        // The tent is created with no delivery setting and gets 1 day with the text 1-2 dny.
        Assert.Equal(("1", "1-2 dny"), (tent["deliveryInDays"].Single(), tent["deliveryText"].Single()));
    }

    [Fact]
    public async Task A_product_limited_to_a_second_store_is_only_in_that_stores_feed()
    {
        await using var shop = new Shop();
        await Feeds.LimitPolesToASecondStoreAsync(shop);

        // The first store's feed skips the poles; the second store's lists them along with the
        // products that aren't limited.
        Assert.Equal(["1", "3"], Feeds.Products(await Feeds.XmlAsync(shop, "/GeneralExport/feeds/products")).Keys);
        Assert.Equal(["1", "2", "3"], Feeds.Products(await Feeds.XmlAsync(shop, "/GeneralExport/feeds/products", "second.local")).Keys);
    }

    [Fact]
    public async Task A_customer_shopping_in_EUR_gets_the_same_EUR_price_as_a_visitor_in_CZK()
    {
        await using var shop = new Shop();
        // Sets up the EUR case through the QR payment tests' helper before the customer signs in.
        await QRPaymentTests.InEurAsync(shop);
        var inEur = await shop.SignInAsync(Shop.CustomerEmail, Shop.CustomerPassword);

        var seenInEur = Feeds.Products(XElement.Parse(await inEur.GetPageAsync("/GeneralExport/feeds/products")))["1"]["priceEurVat"].Single();
        var seenInCzk = Feeds.Products(await Feeds.XmlAsync(shop, "/GeneralExport/feeds/products"))["1"]["priceEurVat"].Single();
        // The EUR price is the same whichever currency the requester shops in.
        Assert.Equal(("75.60", "75.60"), (seenInCzk, seenInEur));
    }
}

/// <summary>
/// 021: the XML feed at /feed/{FeedAddress}, set per store, for the store that the request's host
/// names.
/// </summary>
public class XmlFeedsTests
{
    private const string Configure = "/Admin/XMLFeeds/Configure";

    [Fact]
    public async Task The_menu_entry_opens_the_configuration_which_sets_one_stores_address_and_language_and_shows_its_url()
    {
        await using var shop = new Shop();
        await shop.UseStoreScopeOfFirstStoreAsync();
        var admin = await shop.SignInAsync(Shop.AdminEmail, Shop.AdminPassword);
        var menu = await admin.GetPageAsync("/Admin");
        Assert.Contains("<span class=\"fas fa-file-export\">XML feedy</span>", menu);
        Assert.Contains($"<a href=\"{Configure}\" class=\"fas fa-cog\">Konfigurace</a>", menu);
        // Before any change the configuration shows the full feed url with the default address and
        // port 5000.
        Assert.Contains("href=\"http://localhost:5000/feed/feeds/products\"", await admin.GetPageAsync(Configure));

        // The dictionary is kept because the same fields are posted again below, with the feed
        // switched off.
        var fields = new Dictionary<string, string>
        {
            ["EnableFeed"] = "true", ["FeedAddress"] = "/zbozi/vse/", ["FeedAddress_OverrideForStore"] = "true",
            ["FeedLanguage"] = "en", ["FeedLanguage_OverrideForStore"] = "true", ["FeedCurrency"] = "EUR", ["FeedCurrency_OverrideForStore"] = "true"
        };
        var saved = await (await admin.PostFormAsync(Configure, new(fields))).Content.ReadAsStringAsync();
        Assert.Contains("Uloženo.", saved);
        // The address posted as /zbozi/vse/ is shown without its leading and trailing slashes,
        // after /feed/.
        Assert.Contains("<a id=\"FullFeedUrl\" href=\"http://localhost:5000/feed/zbozi/vse\">", saved);
        Assert.Contains("<option selected=\"selected\" value=\"en\">English</option>", saved);
        Assert.Contains("<option selected=\"selected\" value=\"EUR\">EUR (Euro)</option>", saved);

        // With language en saved for the first store its product name comes in English, while
        // second.local keeps the Czech name and its own url at the default address.
        Assert.Equal("Mountain backpack 30 l", (await Feeds.XmlAsync(shop, "/feed/zbozi/vse")).Element("product")!.Element("name")!.Value);
        Assert.Equal(HttpStatusCode.NotFound, (await Feeds.GetAsync(shop, "/feed/feeds/products")).Status);
        var second = await Feeds.XmlAsync(shop, "/feed/feeds/products", "second.local");
        Assert.Equal("http://second.local", second.Element("url")!.Value);
        Assert.Equal("Horský batoh 30 l", second.Element("product")!.Element("name")!.Value);

        // Switching off only the first store's feed leaves second.local answering.
        fields["EnableFeed"] = "false";
        fields["EnableFeed_OverrideForStore"] = "true";
        await admin.PostFormAsync(Configure, fields);
        Assert.Equal(HttpStatusCode.NotFound, (await Feeds.GetAsync(shop, "/feed/zbozi/vse")).Status);
        Assert.Equal(HttpStatusCode.OK, (await Feeds.GetAsync(shop, "/feed/feeds/products", "second.local")).Status);
    }

    [Fact]
    public async Task The_feed_lists_each_published_simple_product_with_its_fields()
    {
        await using var shop = new Shop();
        // The left-out products are added so the key check below proves they are skipped.
        await Feeds.AddProductsAsync(shop, Feeds.LeftOut());
        var products = Feeds.Products(await Feeds.XmlAsync(shop, "/feed/feeds/products"));

        Assert.Equal(["1", "2", "3"], products.Keys);
        var backpack = products["1"];
        Assert.Equal("Horský batoh 30 l", backpack["name"].Single());
        Assert.Equal("Lehký batoh na jednodenní túry.", backpack["shortDescription"].Single());
        Assert.Equal("<p>Batoh s bederním pásem a pláštěnkou.</p>", backpack["htmlDescription"].Single());
        Assert.Equal("http://localhost:5000/horsky-batoh-30-l", backpack["url"].Single());
        Assert.Equal(("1890.00", "75.60"), (backpack["priceVat"].Single(), backpack["priceEurVat"].Single()));
        // The same backpack reports 0 days here against 1 in the general export, with the same
        // Skladem text.
        Assert.Equal(("0", "Skladem"), (backpack["deliveryInDays"].Single(), backpack["deliveryText"].Single()));
        Assert.Equal("http://localhost/images/thumbs/0000001_0.png", backpack["imgUrl"].Single());
        Assert.Equal("Horalka", backpack["manufacturer"].Single());
        Assert.Equal(("BAT-30", "8594000000011"), (backpack["sku"].Single(), backpack["ean"].Single()));
        Assert.Equal("Outdoor | Batohy", backpack["categoryText"].Single());
        Assert.Equal(("3", "3 dny"), (products["3"]["deliveryInDays"].Single(), products["3"]["deliveryText"].Single()));

        Assert.Equal(HttpStatusCode.NotFound, (await Feeds.GetAsync(shop, "/feed/feeds/other")).Status);
    }

    [Fact]
    public async Task A_slovak_store_named_by_the_request_host_gets_its_own_urls_and_EUR_in_both_prices()
    {
        await using var shop = new Shop();
        // The store URL ends in a slash, yet the feed url below has none and product urls have a
        // single slash after the host.
        await Feeds.AddStoreAsync(shop, "http://obchod.sk/");

        var feed = await Feeds.XmlAsync(shop, "/feed/feeds/products", "obchod.sk");
        Assert.Equal("http://obchod.sk", feed.Element("url")!.Value);
        var backpack = Feeds.Products(feed)["1"];
        Assert.Equal("http://obchod.sk/horsky-batoh-30-l", backpack["url"].Single());
        // Both price fields are in EUR for this store: 75.60 where the first store's priceVat is
        // 1890.00.
        Assert.Equal(("75.60", "75.60"), (backpack["priceVat"].Single(), backpack["priceEurVat"].Single()));
    }
}

/// <summary>
/// 022: feeds kept as rows, each the host's product export in its own language and currency, for
/// its stores, reshaped by its XSLT when it has one.
/// </summary>
public class XmlFeedsGeneralTests
{
    private const string Configure = "/Admin/XMLFeedsGeneral/Configure";

    /// <summary>
    /// Maps the root Products element to SHOP and each Product to a SHOPITEM holding "Name: Price",
    /// so one string per item checks both.
    /// </summary>
    private const string Xslt = """
        <xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
          <xsl:template match="/Products"><SHOP><xsl:for-each select="Product"><SHOPITEM><xsl:value-of select="Name"/>: <xsl:value-of select="Price"/></SHOPITEM></xsl:for-each></SHOP></xsl:template>
        </xsl:stylesheet>
        """;

    /// <summary>
    /// Builds the create or edit form. Without storeId no SelectedStoreIds is sent, and the feed
    /// serves every store, listed as Všechny shopy; an empty XsltTransformation leaves the export
    /// untransformed.
    /// </summary>
    private static Dictionary<string, string> Feed(string url, string languageId, string currencyId, string xslt = "", string? storeId = null)
    {
        var fields = new Dictionary<string, string> { ["FeedUrl"] = url, ["IsEnabled"] = "true", ["LanguageId"] = languageId, ["CurrencyId"] = currencyId, ["XsltTransformation"] = xslt };
        if (storeId != null)
            fields["SelectedStoreIds"] = storeId;
        return fields;
    }

    /// <summary>
    /// Signs in a new admin browser on each call and returns it so the test can post more forms
    /// with it.
    /// </summary>
    private static async Task<Browser> CreateFeedAsync(Shop shop, Dictionary<string, string> fields)
    {
        var admin = await shop.SignInAsync(Shop.AdminEmail, Shop.AdminPassword);
        await admin.PostFormAsync("/Admin/XMLFeedsGeneral/Create", fields);
        return admin;
    }

    /// <summary>
    /// Order is kept, so the comparisons below also check the order in which products are exported.
    /// </summary>
    private static async Task<List<string>> NamesAsync(Shop shop, string path) =>
        (await Feeds.XmlAsync(shop, path)).Elements("Product").Select(p => p.Element("Name")!.Value).ToList();

    [Fact]
    public async Task The_menu_entry_opens_the_feed_list_where_feeds_are_created_and_edited_and_each_answers_at_its_url()
    {
        await using var shop = new Shop();
        var admin = await shop.SignInAsync(Shop.AdminEmail, Shop.AdminPassword);
        var menu = await admin.GetPageAsync("/Admin");
        Assert.Contains("<span class=\"fas fa-file-export\">XML feedy (obecné)</span>", menu);
        Assert.Contains($"<a href=\"{Configure}\" class=\"fas fa-cog\">Konfigurace</a>", menu);

        // Language 2 and currency 2 are English and EUR, as the edit form shows below.
        var created = await (await admin.PostFormAsync("/Admin/XMLFeedsGeneral/Create", Feed("srovnavac", "2", "2"))).Content.ReadAsStringAsync();
        Assert.Contains("Feed byl vytvořen.", created);
        Assert.Contains("<td><a href=\"http://localhost/feed/srovnavac\">", created);
        Assert.Contains("<td>Všechny shopy</td>", created);
        var export = (await Feeds.XmlAsync(shop, "/feed/srovnavac")).Element("Product")!;
        Assert.Equal(("Mountain backpack 30 l", "75.60"), (export.Element("Name")!.Value, export.Element("Price")!.Value));

        var form = await admin.GetPageAsync("/Admin/XMLFeedsGeneral/Edit/1");
        Assert.Contains("<option selected=\"selected\" value=\"2\">English</option>", form);
        Assert.Contains("<option selected=\"selected\" value=\"2\">EUR (Euro)</option>", form);
        // The edit moves the feed to language 1, currency 1, store 1 and a new url; Id must be
        // posted with the fields.
        var fields = Feed("zbozi", "1", "1", storeId: "1");
        fields["Id"] = "1";
        var edited = await (await admin.PostFormAsync("/Admin/XMLFeedsGeneral/Edit/1", fields)).Content.ReadAsStringAsync();
        Assert.Contains("Feed byl upraven.", edited);
        Assert.Contains("<td>Fendalia demo shop</td>", edited);
        // Now the name is Czech and the price is 1890.00, and the old url answers 404 because the
        // url was replaced.
        export = (await Feeds.XmlAsync(shop, "/feed/zbozi")).Element("Product")!;
        Assert.Equal(("Horský batoh 30 l", "1890.00"), (export.Element("Name")!.Value, export.Element("Price")!.Value));
        Assert.Equal(HttpStatusCode.NotFound, (await Feeds.GetAsync(shop, "/feed/srovnavac")).Status);
    }

    [Fact]
    public async Task A_feed_with_an_XSLT_is_the_export_transformed_by_it()
    {
        await using var shop = new Shop();
        await CreateFeedAsync(shop, Feed("heureka", "2", "2", Xslt));

        var transformed = await Feeds.XmlAsync(shop, "/feed/heureka");
        Assert.Equal("SHOP", transformed.Name.LocalName);
        // The prices are in EUR, and the backpack's 75.60 matches its 1890.00 at 25 to the euro;
        // the headlamp keeps its Czech name in the English feed.
        Assert.Equal(["Mountain backpack 30 l: 75.60", "Trekking poles: 39.60", "Čelovka 300 lm: 25.96"], transformed.Elements("SHOPITEM").Select(i => i.Value));
    }

    [Fact]
    public async Task A_feed_for_some_stores_lists_only_their_products_and_a_disabled_feed_answers_404()
    {
        await using var shop = new Shop();
        await Feeds.LimitPolesToASecondStoreAsync(shop);
        // The returned admin browser creates the other two feeds.
        var admin = await CreateFeedAsync(shop, Feed("prvni", "1", "1", storeId: "1"));
        await admin.PostFormAsync("/Admin/XMLFeedsGeneral/Create", Feed("druhy", "1", "1", storeId: "2"));
        var disabled = Feed("vypnuty", "1", "1");
        disabled["IsEnabled"] = "false";
        await admin.PostFormAsync("/Admin/XMLFeedsGeneral/Create", disabled);

        // The store 1 feed lacks the poles; the store 2 feed lists all three in id order.
        Assert.Equal(["Horský batoh 30 l", "Čelovka 300 lm"], await NamesAsync(shop, "/feed/prvni"));
        Assert.Equal(["Horský batoh 30 l", "Trekové hole", "Čelovka 300 lm"], await NamesAsync(shop, "/feed/druhy"));
        // A disabled feed answers 404 even though its url is set.
        Assert.Equal(HttpStatusCode.NotFound, (await Feeds.GetAsync(shop, "/feed/vypnuty")).Status);
    }

    [Fact]
    public async Task A_broken_XSLT_fails_the_request_and_the_admin_who_opened_it_keeps_his_language_and_currency()
    {
        await using var shop = new Shop();
        // The stylesheet text is cut short, so building the feed fails; the feed is set to
        // language 2 and currency 2.
        var admin = await CreateFeedAsync(shop, Feed("rozbity", "2", "2", "<xsl:stylesheet"));

        // The admin fetches the feed in his own session, so the checks after the failure concern
        // his own customer record.
        Assert.Equal(HttpStatusCode.InternalServerError, (await admin.GetAsync("/feed/rozbity")).StatusCode);
        // The label is Czech, so the admin's pages still render in language 1.
        Assert.Contains("Uživatelské jméno: admin", await admin.GetPageAsync("/customer/info"));
        // Customer 1 is read straight from the repository; his currency id must still be 1 after
        // the failed feed that used currency 2.
        await shop.WithServicesAsync(async services =>
            Assert.Equal(1, (await services.GetRequiredService<IRepository<Customer>>().GetByIdAsync(1)).CurrencyId));
    }
}
