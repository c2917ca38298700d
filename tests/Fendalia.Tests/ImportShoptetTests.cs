/*
 * Drives the import plugin's admin page with multipart uploads of XML exports. AdminAsync signs in
 * on a dedicated client, and UploadAsync scrapes the antiforgery token, posts the file to an
 * action and returns the alert shown afterwards. The tests then check the resulting products and
 * categories through the DI services and the public product and category pages.
 */
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Catalog;
using Nop.Data;
using Nop.Services.Catalog;

namespace Fendalia.Tests;

/// <summary>
/// 011: Shoptet product and category exports uploaded on the admin page, turned by the part's XSLT
/// into products (matched by SKU) and categories (matched by name, with their parents).
/// </summary>
public class ImportShoptetTests
{
    private const string Configure = "/Admin/ImportShoptet/Configure";

    /// <summary>
    /// Three items: BAT-30, whose SKU already exists in the seeded shop; SPA-1, which is new and
    /// lists two category paths; and one with an empty CODE, which is never imported.
    /// </summary>
    internal const string Products = """
        <SHOP>
          <SHOPITEM><NAME>Horský batoh 30 l Plus</NAME><CODE>BAT-30</CODE><PRICE_VAT>2190.50</PRICE_VAT><CATEGORIES><CATEGORY>Outdoor &gt; Batohy</CATEGORY></CATEGORIES></SHOPITEM>
          <SHOPITEM><NAME>Spacák Alpin</NAME><CODE>SPA-1</CODE><PRICE_VAT>3490</PRICE_VAT><CATEGORIES><CATEGORY>Outdoor &gt; Batohy</CATEGORY><CATEGORY>Outdoor</CATEGORY></CATEGORIES></SHOPITEM>
          <SHOPITEM><NAME>Bez kódu</NAME><CODE></CODE><PRICE_VAT>10</PRICE_VAT></SHOPITEM>
        </SHOP>
        """;

    /// <summary>
    /// A child listed before its parent, a parent that exists in the shop already, a hidden one.
    /// </summary>
    private const string Categories = """
        <CATEGORIES>
          <CATEGORY><ID>10</ID><PARENT_ID>11</PARENT_ID><TITLE>Spacáky</TITLE><DESCRIPTION>Spací pytle</DESCRIPTION><PRIORITY>3</PRIORITY><VISIBLE>1</VISIBLE></CATEGORY>
          <CATEGORY><ID>11</ID><PARENT_ID></PARENT_ID><TITLE>Outdoor</TITLE><DESCRIPTION>Vše ven</DESCRIPTION><PRIORITY>1</PRIORITY><VISIBLE>1</VISIBLE></CATEGORY>
          <CATEGORY><ID>12</ID><PARENT_ID></PARENT_ID><TITLE>Výprodej</TITLE><PRIORITY>9</PRIORITY><VISIBLE>0</VISIBLE></CATEGORY>
        </CATEGORIES>
        """;

    /// <summary>
    /// Signs the administrator in on a client of its own, which can post files.
    /// </summary>
    internal static async Task<(HttpClient Client, Browser Browser)> AdminAsync(Shop shop)
    {
        var client = shop.CreateClient();
        var browser = new Browser(client);
        await browser.PostFormAsync("/login", new() { ["Email"] = Shop.AdminEmail, ["Password"] = Shop.AdminPassword });
        return (client, browser);
    }

    /// <summary>
    /// Uploads the file (none when null) with the page's form and returns the notification shown after it.
    /// </summary>
    internal static async Task<string> UploadAsync((HttpClient Client, Browser Browser) admin, string action, string? xml)
    {
        // Loads the Configure page first and takes the __RequestVerificationToken value from its
        // hidden input. Without that token the multipart post would be rejected by antiforgery
        // validation.
        var token = Regex.Match(await admin.Browser.GetPageAsync(Configure), "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;
        var form = new MultipartFormDataContent { { new StringContent(token), "__RequestVerificationToken" } };
        // When xml is null only the token is posted, which lets a test exercise the missing-file
        // message.
        if (xml != null)
            form.Add(new ByteArrayContent(Encoding.UTF8.GetBytes(xml)), "importFile", "export.xml");
        var page = await (await admin.Client.PostAsync($"/Admin/ImportShoptet/{action}", form)).Content.ReadAsStringAsync();
        // Returns the whole first alert div, tag included, which is why callers match on text such
        // as alert-success">. When no alert is rendered the result is an empty string and the
        // callers' Contains checks fail.
        return Regex.Match(page, "<div class=\"alert alert-\\w+\">([^<]*)</div>").Value;
    }

    [Fact]
    public async Task A_product_export_inserts_new_products_with_their_sku_and_updates_them_on_the_next_import()
    {
        await using var shop = new Shop();
        var admin = await AdminAsync(shop);
        // First run: SPA-1 is inserted and BAT-30 updates the existing seeded product, while the
        // item without a code counts in neither figure.
        Assert.Contains("alert-success\">Import dokončen (Inserted: 1, Updated: 1)", await UploadAsync(admin, "ImportProducts", Products));
        // A second identical upload matches both items by SKU, so nothing is inserted again.
        Assert.Contains("alert-success\">Import dokončen (Inserted: 0, Updated: 2)", await UploadAsync(admin, "ImportProducts", Products));

        await shop.WithServicesAsync(async services =>
        {
            var products = services.GetRequiredService<IProductService>();
            var sleepingBag = await products.GetProductBySkuAsync("SPA-1");
            Assert.Equal(("Spacák Alpin", 3490m, true), (sleepingBag.Name, sleepingBag.Price, sleepingBag.Published));
            var backpack = await products.GetProductBySkuAsync("BAT-30");
            // The backpack keeps Id 1, showing the update reused the existing row, and takes the
            // export's name and the decimal price 2190.50.
            Assert.Equal((1, "Horský batoh 30 l Plus", 2190.50m), (backpack.Id, backpack.Name, backpack.Price));
            // Queries the repository table directly, so two import runs must leave exactly one row
            // with SKU SPA-1.
            Assert.Single(services.GetRequiredService<IRepository<Product>>().Table, p => p.Sku == "SPA-1");
            var categories = services.GetRequiredService<ICategoryService>();
            var mapped = (await categories.GetProductCategoriesByProductIdAsync(sleepingBag.Id, true)).Select(pc => pc.CategoryId).Order();
            // The two CATEGORY entries of SPA-1 end as exactly the mappings to categories 1 and 2,
            // sorted for comparison.
            Assert.Equal(new[] { 1, 2 }, mapped);
        });
        // The new product gets a public page at a slug built from its name.
        Assert.Contains("Spacák Alpin", await shop.Browse().GetPageAsync("/spacak-alpin"));
    }

    [Fact]
    public async Task A_category_export_creates_and_updates_categories_under_their_parents()
    {
        await using var shop = new Shop();
        var admin = await AdminAsync(shop);
        // Spacáky and Výprodej are inserted and Outdoor, which already exists, is updated. Spacáky
        // appears before its parent in the file and is still placed under it.
        Assert.Contains("alert-success\">Import dokončen [Categories] (Inserted: 2, Updated: 1)", await UploadAsync(admin, "ImportCategories", Categories));
        Assert.Contains("alert-success\">Import dokončen [Categories] (Inserted: 0, Updated: 3)", await UploadAsync(admin, "ImportCategories", Categories));

        await shop.WithServicesAsync(services =>
        {
            var all = services.GetRequiredService<IRepository<Category>>().Table.ToList();
            var sleepingBags = Assert.Single(all, c => c.Name == "Spacáky");
            // The export's parent ID 11 resolves to the shop's existing Outdoor, Id 1; PRIORITY
            // becomes DisplayOrder and VISIBLE 1 becomes Published.
            Assert.Equal((1, "Spací pytle", 3, true), (sleepingBags.ParentCategoryId, sleepingBags.Description, sleepingBags.DisplayOrder, sleepingBags.Published));
            Assert.Equal("Vše ven", Assert.Single(all, c => c.Name == "Outdoor").Description);
            Assert.False(Assert.Single(all, c => c.Name == "Výprodej").Published);
            return Task.CompletedTask;
        });
        Assert.Contains("Spacáky", await shop.Browse().GetPageAsync("/spacaky"));
    }

    [Fact]
    public async Task The_menu_leads_to_the_page_which_refuses_a_missing_file_reports_a_broken_one_and_warns_when_nothing_was_imported()
    {
        await using var shop = new Shop();
        var admin = await AdminAsync(shop);
        // The regex requires the plugin's menu node, with its icon and title, to be followed
        // directly by a list whose first entry links to Configure.
        Assert.Matches("data-system-name=\"Fendalia.Plugin.Misc.ImportShoptet\">\\s*<span class=\"fas fa-search\">Import ze Shoptetu</span>\\s*<ul>\\s*<li[^>]*>\\s*" +
                       "<a href=\"/Admin/ImportShoptet/Configure\"", await admin.Browser.GetPageAsync("/Admin"));

        Assert.Contains("alert-error\">Vyberte soubor k importu.", await UploadAsync(admin, "ImportProducts", null));
        // Unclosed XML reaches the transformation and is reported as an error instead of failing
        // the request.
        Assert.Contains("alert-error\">Import failed: Nepodařilo se transformovat XML", await UploadAsync(admin, "ImportProducts", "<SHOP><SHOPITEM>"));
        Assert.Contains("alert-error\">Category import failed: Nepodařilo se transformovat XML", await UploadAsync(admin, "ImportCategories", "no xml"));
        // An item without a CODE transforms but yields no product, so a warning is shown rather
        // than a success.
        Assert.Contains("alert-warning\">Nebyly importovány žádné produkty.", await UploadAsync(admin, "ImportProducts", "<SHOP><SHOPITEM><NAME>Bez kódu</NAME></SHOPITEM></SHOP>"));
        Assert.Contains("alert-warning\">Nebyly importovány žádné kategorie.", await UploadAsync(admin, "ImportCategories", "<CATEGORIES />"));
    }
}
