/*
 * Integration tests for the Heureka product feed plugin, driving a freshly built shop through
 * browser helpers. Each test creates its own Shop and disposes it at the end. In most tests the
 * administrator first saves the plugin's configuration, and sometimes product or category edit
 * pages. A guest then fetches the feed and the test asserts on its items. The edit pages are saved
 * by scraping the rendered form with FormAsync, changing some fields and posting the result back,
 * so unchanged fields keep their saved values. CheckoutAsync places a real order so the conversion
 * script on the completed page can be compared with the stored order.
 */
using System.Globalization;
using System.Net;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Nop.Services.Orders;

namespace Fendalia.Tests;

/// <summary>
/// 010: the Heureka.cz product feed, its settings per store, the Heureka fields on the admin product
/// and category pages (categories from the stand-in of Heureka's category file), the conversion
/// code on the product and order-completed pages, its scheduled task and admin menu entry.
/// </summary>
public class HeurekaXmlFeedTests
{
    /// <summary>
    /// Every ConfigureAsync call in these tests posts to this page, and the menu test expects its
    /// link in the admin menu.
    /// </summary>
    private const string Configure = "/Admin/HeurekaXMLFeed/Configure";
    /// <summary>
    /// The default endpoint "products/all" is served under /heureka/, as the 404 test shows when it
    /// moves the endpoint to export/heureka.xml.
    /// </summary>
    private const string Feed = "/heureka/products/all";

    /// <summary>
    /// Saves the part's configuration page with the given fields (the feed on at products/all unless
    /// they say otherwise), as the administrator; returns the administrator's browser.
    /// </summary>
    internal static async Task<Browser> ConfigureAsync(Shop shop, string configure, Dictionary<string, string> fields)
    {
        await OutsideServers.EnsureStartedAsync();
        var admin = await shop.SignInAsync(Shop.AdminEmail, Shop.AdminPassword);
        // TryAdd keeps any EnableFeed or FeedEndpointName the caller passed, so a test can send
        // "false" to turn the feed off. The caller's dictionary is changed in place.
        fields.TryAdd("EnableFeed", "true");
        fields.TryAdd("FeedEndpointName", "products/all");
        var saved = await admin.PostFormAsync(configure, fields);
        // A save is judged by the success text on the returned page, not by the status code.
        Assert.Contains("Nastavení pluginu bylo uloženo.", await saved.Content.ReadAsStringAsync());
        return admin;
    }

    /// <summary>
    /// The fields a browser posts with the form of the given id, as the page fills them in: checked
    /// boxes only, selected options (else the first), the first value of a name; the form ends at the
    /// first &lt;/form&gt;, as a browser ends it.
    /// </summary>
    internal static async Task<Dictionary<string, string>> FormAsync(Browser browser, string url, string formId)
    {
        // The lazy match stops at the first closing form tag after the id. The id must follow a
        // space inside the form tag. With no match, Value is empty and the method returns an empty
        // dictionary.
        var form = Regex.Match(await browser.GetPageAsync(url), $"<form[^>]* id=\"{formId}\"[\\s\\S]*?</form>").Value;
        var fields = new Dictionary<string, string>();
        foreach (var input in Regex.Matches(form, "<input [^>]*>").Select(m => m.Value))
        {
            var name = Regex.Match(input, " name=\"([^\"]+)\"").Groups[1].Value;
            // Unchecked checkboxes are skipped, as a browser skips them. TryAdd keeps only the
            // first value posted under a name. An input without a value attribute gives an empty
            // string.
            if (name.Length > 0 && (!input.Contains("type=\"checkbox\"") || input.Contains("checked=\"checked\"")))
                fields.TryAdd(name, WebUtility.HtmlDecode(Regex.Match(input, " value=\"([^\"]*)\"").Groups[1].Value));
        }
        // The optional \r?\n? drops one newline right after the opening tag, which HTML parsing
        // also drops, so a textarea's value survives a round trip unchanged.
        foreach (Match area in Regex.Matches(form, "<textarea [^>]*name=\"([^\"]+)\"[^>]*>\\r?\\n?([\\s\\S]*?)</textarea>"))
            fields.TryAdd(area.Groups[1].Value, WebUtility.HtmlDecode(area.Groups[2].Value));
        foreach (Match select in Regex.Matches(form, "<select [^>]*name=\"([^\"]+)\"[^>]*>([\\s\\S]*?)</select>"))
        {
            // This pattern needs selected to come before value in exactly this order. If no option
            // is selected the first option is used. A select with no options yields "", because a
            // failed match has empty groups.
            var option = Regex.Match(select.Groups[2].Value, "<option selected=\"selected\" value=\"([^\"]*)\"");
            if (!option.Success)
                option = Regex.Match(select.Groups[2].Value, "<option value=\"([^\"]*)\"");
            // Inputs are read before textareas and selects, so an input that shares a name with a
            // select wins.
            fields.TryAdd(select.Groups[1].Value, WebUtility.HtmlDecode(option.Groups[1].Value));
        }
        return fields;
    }

    /// <summary>
    /// The administrator opens the product's (or category's) edit page, changes the given fields
    /// (null unticks a box) and saves it.
    /// </summary>
    internal static async Task SaveEditPageAsync(Browser admin, string entity, int id, Dictionary<string, string?> changes)
    {
        // For example, "Product" and 3 give "/Admin/Product/Edit/3", and the form is looked up by
        // the id "product-form".
        var page = $"/Admin/{entity}/Edit/{id}";
        var fields = await FormAsync(admin, page, $"{entity.ToLowerInvariant()}-form");
        // A null value removes the field, so the box is posted unticked. Any other value
        // overwrites the field or adds it.
        foreach (var (name, value) in changes)
            if (value == null)
                fields.Remove(name);
            else
                fields[name] = value;
        var saved = await admin.PostFormAsync(page, fields, $"/Admin/{entity}/Edit");
        Assert.Equal(HttpStatusCode.OK, saved.StatusCode);
        // The final request path must end with the same edit page, so a save that lands anywhere
        // else fails here.
        Assert.EndsWith(page, saved.RequestMessage!.RequestUri!.AbsolutePath);
    }

    /// <summary>
    /// The feed's items by ITEM_ID, each as its "ELEMENT=value" lines in order.
    /// </summary>
    internal static async Task<Dictionary<string, string[]>> FeedItemsAsync(Browser guest, string feed)
    {
        var response = await guest.GetAsync(feed);
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.StartsWith("text/xml", response.Content.Headers.ContentType!.MediaType);
        // Items are keyed by the value of their first child element, the ITEM_ID. ToDictionary
        // throws on a repeated id, and First throws on an item with no children, so either fails
        // the test.
        return XDocument.Parse(await response.Content.ReadAsStringAsync()).Root!.Elements().ToDictionary(
            item => item.Elements().First().Value,
            item => item.Elements().Select(e => $"{e.Name.LocalName}={e.Value}").ToArray());
    }

    /// <summary>
    /// The customer orders two backpacks through the storefront checkout (PPL home delivery, the QR
    /// bank-transfer payment, confirm); returns the completed page and the order.
    /// </summary>
    internal static async Task<(string Page, global::Nop.Core.Domain.Orders.Order Order)> CheckoutAsync(Shop shop)
    {
        var admin = await shop.SignInAsync(Shop.AdminEmail, Shop.AdminPassword);
        // The shipping plugin is pointed at OutsideServers.Address + "/ppl", so checkout never
        // leaves the test servers. Dimensions use comma decimals, as the admin forms here expect;
        // MaxCpc "12,5" likewise becomes 12.50.
        await admin.PostFormAsync("/Admin/PPL/Configure", new()
        {
            ["ShippingEnabled"] = "true", ["ApiUrl"] = OutsideServers.Address + "/ppl", ["ClientID"] = "ppl-demo-client",
            ["ClientSecret"] = "ppl-demo-secret", ["DefaultWeight"] = "1", ["DefaultLength"] = "0,30", ["DefaultWidth"] = "0,30",
            ["DefaultHeight"] = "0,30", ["CheckoutWidget"] = "1", ["DefaultWarehouseId"] = "1"
        });
        var customer = await shop.SignInAsync(Shop.CustomerEmail, Shop.CustomerPassword);
        // The customer adds quantity 2 of the backpack, which the conversion test later expects as
        // '2'.
        await customer.PostFormAsync("/horsky-batoh-30-l", new() { ["quantity"] = "2" }, "/addproducttocart/details/1/1");
        await customer.PostFormAsync("/checkout/billingaddress", new() { ["addressId"] = "1" }, "/checkout/selectbillingaddress");
        await customer.PostFormAsync("/checkout/shippingaddress", new() { ["addressId"] = "1" }, "/checkout/selectshippingaddress");
        // The shipping option value is the option's name, then "___", then the plugin's system
        // name.
        await customer.PostFormAsync("/checkout/shippingmethod", new() { ["shippingoption"] = "PPL - balík na adresu (CZ)___Fendalia.Plugin.Shipping.PPL" });
        await customer.PostFormAsync("/checkout/paymentmethod", new() { ["paymentmethod"] = "Fendalia.Plugin.Payments.QRPayment" });
        var completed = await customer.PostFormAsync("/checkout/confirm", new());
        Assert.Equal(HttpStatusCode.OK, completed.StatusCode);
        // The order id comes from the final URL /checkout/completed/{id}. If confirm ends
        // elsewhere, the group is empty and int.Parse throws.
        var orderId = int.Parse(Regex.Match(completed.RequestMessage!.RequestUri!.AbsolutePath, "^/checkout/completed/(\\d+)$").Groups[1].Value);
        global::Nop.Core.Domain.Orders.Order order = null!;
        // The order is read through the shop's services. The null! placeholder is replaced inside
        // the callback before it is returned.
        await shop.WithServicesAsync(async services => order = await services.GetRequiredService<IOrderService>().GetOrderByIdAsync(orderId));
        return (await completed.Content.ReadAsStringAsync(), order);
    }

    /// <summary>
    /// This client uses the host second.local, which the first test uses as the second store's
    /// address. Settings saved for the first store only do not reach it.
    /// </summary>
    internal static Browser SecondStoreGuest(Shop shop) =>
        new(shop.CreateClient(new WebApplicationFactoryClientOptions { BaseAddress = new Uri("http://second.local/") }));

    [Fact]
    public async Task Configure_saves_per_store_and_lists_delivery_dates_shipping_methods_and_heureka_categories()
    {
        await using var shop = new Shop();
        // The store scope makes the _OverrideForStore fields posted below apply to the first store
        // only.
        await shop.UseStoreScopeOfFirstStoreAsync();
        await OutsideServers.EnsureStartedAsync();
        var admin = await shop.SignInAsync(Shop.AdminEmail, Shop.AdminPassword);
        var page = await admin.GetPageAsync(Configure);
        // The page lists delivery dates with their day count, shipping methods, Heureka category
        // options and specification attributes usable as the name source.
        Assert.Contains("<tr><td>Skladem</td><td>0</td></tr>", page);
        Assert.Contains("<tr><td>Kurýr</td><td>Doručení na adresu do 2 dnů</td><td>1</td></tr>", page);
        Assert.Contains("<option value=\"Heureka.cz | Dům a zahrada | Svítidla\">", page);
        Assert.Contains("<option value=\"spec_attr_1\">Specifikační atribut: Barva</option>", page);

        await ConfigureAsync(shop, Configure, new()
        {
            ["EnableFeed"] = "false", ["EnableFeed_OverrideForStore"] = "true",
            ["DefaultProductNameSource"] = "spec_attr_1", ["DefaultProductNameSource_OverrideForStore"] = "true"
        });
        Assert.Contains("<option selected=\"selected\" value=\"spec_attr_1\">", await admin.GetPageAsync(Configure));
        // The feed is off for the first store only: its guest gets 404 while the second store
        // still serves all three items.
        Assert.Equal(HttpStatusCode.NotFound, (await shop.Browse().GetAsync(Feed)).StatusCode);
        Assert.Equal(3, (await FeedItemsAsync(SecondStoreGuest(shop), Feed)).Count);
    }

    [Fact]
    public async Task The_feed_lists_the_products_with_their_fields_in_the_configured_language_and_currency()
    {
        await using var shop = new Shop();
        // Language "en" makes product 1's name English; product 3 keeps its Czech name. EUR sets
        // the currency and prices, and "12,5" becomes HEUREKA_CPC=12.50. The default category
        // fills CATEGORYTEXT for products without their own mapping.
        await ConfigureAsync(shop, Configure, new()
        {
            ["SelectedFeedLanguage"] = "en", ["SelectedFeedCurrency"] = "EUR", ["MaxCpc"] = "12,5",
            ["DefaultCategoryName"] = "Heureka.cz | Sport | Outdoorové vybavení | Batohy"
        });
        var items = await FeedItemsAsync(shop.Browse(), Feed);
        Assert.Equal(new[] { "1", "2", "3" }, items.Keys);
        // Element order matters here. Product 1's second picture shows up as IMGURL_ALTERNATIVE
        // after EAN.
        Assert.Equal(new[]
        {
            "ITEM_ID=1", "PRODUCTNAME=Mountain backpack 30 l", "DESCRIPTION=Batoh s bederním pásem a pláštěnkou.",
            "URL=http://localhost:5000/horsky-batoh-30-l", "PRICE_VAT=75.60", "CURRENCY=EUR",
            "IMGURL=http://localhost/images/thumbs/0000001_0.png", "CATEGORYTEXT=Heureka.cz | Sport | Outdoorové vybavení | Batohy",
            "HEUREKA_CPC=12.50", "EAN=8594000000011", "IMGURL_ALTERNATIVE=http://localhost/images/thumbs/0000003_0.png", "MANUFACTURER=Horalka"
        }, items["1"]);
        // No picture, no manufacturer, no localized name; delivery "3 dny" gives 3 days.
        Assert.Equal(new[]
        {
            "ITEM_ID=3", "PRODUCTNAME=Čelovka 300 lm", "DESCRIPTION=Čelovka s USB-C nabíjením.", "URL=http://localhost:5000/celovka-usb-c",
            "PRICE_VAT=25.96", "CURRENCY=EUR", "IMGURL=", "CATEGORYTEXT=Heureka.cz | Sport | Outdoorové vybavení | Batohy",
            "HEUREKA_CPC=12.50", "EAN=8594000000035", "DELIVERY_DATE=3"
        }, items["3"]);
    }

    [Fact]
    public async Task The_feed_answers_404_when_turned_off_or_at_another_path()
    {
        await using var shop = new Shop();
        var guest = shop.Browse();
        Assert.Equal(3, (await FeedItemsAsync(guest, Feed)).Count);
        // Only the exact endpoint path answers; its prefixes return 404.
        Assert.Equal(HttpStatusCode.NotFound, (await guest.GetAsync("/heureka/products")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await guest.GetAsync("/heureka")).StatusCode);

        await ConfigureAsync(shop, Configure, new() { ["FeedEndpointName"] = "export/heureka.xml" });
        Assert.Equal(HttpStatusCode.NotFound, (await guest.GetAsync(Feed)).StatusCode);
        // After the move, the old path is 404 and the feed is at /heureka/ plus the new endpoint.
        Assert.Equal(3, (await FeedItemsAsync(guest, "/heureka/export/heureka.xml")).Count);

        await ConfigureAsync(shop, Configure, new() { ["EnableFeed"] = "false", ["FeedEndpointName"] = "export/heureka.xml" });
        // With the feed disabled, even the configured path returns 404.
        Assert.Equal(HttpStatusCode.NotFound, (await guest.GetAsync("/heureka/export/heureka.xml")).StatusCode);
    }

    [Fact]
    public async Task Heureka_fields_saved_on_the_admin_product_and_category_pages_shape_the_feed()
    {
        await using var shop = new Shop();
        var admin = await ConfigureAsync(shop, Configure, new());
        const string backpacks = "Heureka.cz | Sport | Outdoorové vybavení | Batohy";
        await SaveEditPageAsync(admin, "Product", 1, new() { ["HeurekaCategory"] = backpacks });
        await SaveEditPageAsync(admin, "Product", 2, new() { ["HeurekaProductBazar"] = "true" });
        await SaveEditPageAsync(admin, "Category", 3, new() { ["HeurekaCategoryDisableInFeed"] = "true" });

        var items = await FeedItemsAsync(shop.Browse(), Feed);
        // After the three saves only item 1 remains in the feed, and it carries its own category.
        Assert.Equal(new[] { "1" }, items.Keys);
        Assert.Contains($"CATEGORYTEXT={backpacks}", items["1"]);
        // Both saved values are shown again on the edit pages, so the product form round-trips
        // them.
        Assert.Contains($"<option selected=\"selected\" value=\"{backpacks}\">", await admin.GetPageAsync("/Admin/Product/Edit/1"));
        Assert.Contains("<input type=\"checkbox\" name=\"HeurekaProductBazar\" value=\"true\" checked=\"checked\" />", await admin.GetPageAsync("/Admin/Product/Edit/2"));
    }

    [Fact]
    public async Task The_category_text_is_the_products_own_else_the_deepest_mapped_category_else_the_default()
    {
        await using var shop = new Shop();
        var admin = await ConfigureAsync(shop, Configure, new() { ["DefaultCategoryName"] = "Heureka.cz | Dům a zahrada | Svítidla" });
        const string outdoor = "Heureka.cz | Sport | Outdoorové vybavení | Trekové hole", backpacks = "Heureka.cz | Sport | Outdoorové vybavení | Batohy";
        // Backpacks (category 2) sit under Outdoor (1): the backpack takes Outdoor's mapping, then its own category's.
        await SaveEditPageAsync(admin, "Category", 1, new() { ["HeurekaCategory_Category"] = outdoor });
        // Products 1 and 2 inherit the Outdoor mapping, while product 3 lies outside it and falls
        // back to the configured default.
        var items = await FeedItemsAsync(shop.Browse(), Feed);
        Assert.Contains($"CATEGORYTEXT={outdoor}", items["1"]);
        Assert.Contains($"CATEGORYTEXT={outdoor}", items["2"]);
        Assert.Contains("CATEGORYTEXT=Heureka.cz | Dům a zahrada | Svítidla", items["3"]);

        await SaveEditPageAsync(admin, "Category", 2, new() { ["HeurekaCategory_Category"] = backpacks });
        await SaveEditPageAsync(admin, "Product", 2, new() { ["HeurekaCategory"] = backpacks });
        items = await FeedItemsAsync(shop.Browse(), Feed);
        // Once category 2 has its own mapping, product 1 takes it as the deeper category. Product
        // 2 shows the same text through its own field.
        Assert.Contains($"CATEGORYTEXT={backpacks}", items["1"]);
        Assert.Contains($"CATEGORYTEXT={backpacks}", items["2"]);
    }

    [Fact]
    public async Task Products_flagged_or_under_an_excluded_parent_category_stay_out_until_the_box_is_unticked()
    {
        await using var shop = new Shop();
        var admin = await ConfigureAsync(shop, Configure, new());
        await SaveEditPageAsync(admin, "Product", 3, new() { ["HeurekaProductDisableInFeed"] = "true" });
        await SaveEditPageAsync(admin, "Category", 1, new() { ["HeurekaCategoryDisableInFeed"] = "true" });
        // The product flag removes product 3, and the flag on parent category 1 removes the
        // products beneath it, leaving the feed empty.
        Assert.Empty(await FeedItemsAsync(shop.Browse(), Feed));

        // Saving the pages again unchanged keeps the ticked boxes.
        await SaveEditPageAsync(admin, "Product", 3, new());
        // The unchanged save works because FormAsync posts the ticked boxes back as they are.
        await SaveEditPageAsync(admin, "Category", 1, new());
        Assert.Empty(await FeedItemsAsync(shop.Browse(), Feed));

        await SaveEditPageAsync(admin, "Category", 1, new() { ["HeurekaCategoryDisableInFeed"] = null });
        // With category 1 unticked, products 1 and 2 come back, but product 3 stays out by its own
        // flag.
        Assert.Equal(new[] { "1", "2" }, (await FeedItemsAsync(shop.Browse(), Feed)).Keys);
    }

    [Fact]
    public async Task A_product_import_keeps_the_products_disable_in_feed_flag()
    {
        await using var shop = new Shop();
        var admin = await ConfigureAsync(shop, Configure, new());
        await SaveEditPageAsync(admin, "Product", 1, new() { ["HeurekaProductDisableInFeed"] = "true" });
        // The Shoptet export updates product 1 (SKU BAT-30) through the import form.
        Assert.Contains("Updated: 1", await ImportShoptetTests.UploadAsync(await ImportShoptetTests.AdminAsync(shop), "ImportProducts", ImportShoptetTests.Products));
        // The import reports one update, yet product 1 stays out of the feed, so the import keeps
        // the flag.
        Assert.DoesNotContain("1", (await FeedItemsAsync(shop.Browse(), Feed)).Keys);
    }

    [Fact]
    public async Task The_conversion_code_is_on_the_product_and_order_completed_pages_while_tracking_is_on()
    {
        await using var shop = new Shop();
        const string script = "https://im9.cz/cz/js/ext/2-roi-async.js";
        // Before tracking is enabled, the product page has no Heureka script.
        Assert.DoesNotContain(script, await shop.Browse().GetPageAsync("/horsky-batoh-30-l"));

        await ConfigureAsync(shop, Configure, new() { ["EnableHeurekaConversionTracking"] = "true", ["HeurekaPublicKey"] = "ABCDEF0123456789" });
        Assert.Contains(script, await shop.Browse().GetPageAsync("/horsky-batoh-30-l"));
        var (page, order) = await CheckoutAsync(shop);
        // The conversion code is taken from the script element with class heureka-conversion on
        // the completed page. Only lines starting with heureka( are compared below.
        var code = Regex.Match(page, "<script class=\"heureka-conversion\">([\\s\\S]*?)</script>").Groups[1].Value;
        Assert.Equal(new[]
        {
            "heureka('authenticate', 'ABCDEF0123456789');", $"heureka('set_order_id', '{order.CustomOrderNumber}');",
            "heureka('add_product', '1', 'Horsk\\u00FD batoh 30 l', '1890.00', '2');",
            $"heureka('set_total_vat', '{order.OrderTotal.ToString("0.00", CultureInfo.InvariantCulture)}');",
            "heureka('set_currency', 'CZK');", "heureka('send', 'Order');"
        }, code.Split('\n').Select(l => l.Trim()).Where(l => l.StartsWith("heureka(")));
    }

    [Fact]
    public async Task The_admin_menu_entry_opens_the_configuration_page()
    {
        await using var shop = new Shop();
        await OutsideServers.EnsureStartedAsync();
        var admin = await shop.SignInAsync(Shop.AdminEmail, Shop.AdminPassword);
        // The menu's Heureka XML feed group must contain a link to the configuration page as its
        // first entry.
        Assert.Matches("<span class=\"fas fa-file-export\">Heureka XML feed</span>\\s*<ul>\\s*<li[^>]*>\\s*<a href=\"/Admin/HeurekaXMLFeed/Configure\"",
            await admin.GetPageAsync("/Admin"));
        // The configuration page links the full public feed address built from the default
        // endpoint.
        Assert.Contains("<a id=\"FeedAddress\" href=\"http://localhost:5000/heureka/products/all\">", await admin.GetPageAsync(Configure));
    }
}
