/*
 * Each test starts its own Shop, saves cutoff times through the admin configuration form as a
 * signed-in admin, and then loads product pages as a guest to check the banner. The backpack's
 * cutoff must come from the Praha row and the poles' cutoff from the Brno row. BannerFor builds
 * the expected text from the current time, so the assertions hold at any hour. The last test first
 * adds a second store and puts the admin in the first store's scope, so the values are saved for
 * that store.
 */
namespace Fendalia.Tests;

/// <summary>
/// 039: the admin sets cutoff times; the product page shows the banner for the cutoff of the
/// warehouse that holds the product's stock.
/// </summary>
public class ShippingDeadlineTests
{
    private const string Configure = "/Admin/ShippingDeadline/Configure";

    // Praha (warehouse 1) holds the backpack; the poles have no stock in Praha, 5 in Brno (warehouse 2).
    private const string Backpack = "/horsky-batoh-30-l";
    private const string Poles = "/trekove-hole";

    /// <summary>
    /// Compares the current local time of day with the parsed cutoff. At 14:10 with "23:59" it
    /// gives the "order by" wording. With "00:00" it always gives the "already passed" wording,
    /// because TimeOfDay is never below zero.
    /// </summary>
    private static string BannerFor(string cutoff) =>
        DateTime.Now.TimeOfDay < TimeSpan.Parse(cutoff)
            ? $"Objednejte do {cutoff} a odešleme ještě dnes."
            : $"Dnešní uzávěrka v {cutoff} už minula, objednávku odešleme zítra.";

    [Fact]
    public async Task Admin_sets_default_and_warehouse_cutoffs_and_the_product_page_shows_the_cutoff_of_the_stocked_warehouse()
    {
        await using var shop = new Shop();
        var admin = await shop.SignInAsync(Shop.AdminEmail, Shop.AdminPassword);
        var form = await admin.GetPageAsync(Configure);
        Assert.Contains("Sklad Praha", form);
        Assert.Contains("Sklad Brno", form);

        var saved = await admin.PostFormAsync(Configure, new()
        {
            ["DefaultDeadline"] = "23:59",
            ["Warehouses[0].WarehouseId"] = "1",
            ["Warehouses[0].Deadline"] = "",
            ["Warehouses[1].WarehouseId"] = "2",
            ["Warehouses[1].Deadline"] = "00:00"
        });
        var page = await saved.Content.ReadAsStringAsync();
        Assert.Contains("Nastavení pluginu bylo uloženo.", page);
        // The page returned after saving re-renders the form, so this confirms that the stored
        // default is shown again.
        Assert.Contains("value=\"23:59\"", page);

        var guest = shop.Browse();
        Assert.Contains(BannerFor("23:59"), await guest.GetPageAsync(Backpack));
        Assert.Contains(BannerFor("00:00"), await guest.GetPageAsync(Poles));
    }

    [Fact]
    public async Task Saving_the_form_as_shown_with_a_new_default_keeps_unset_warehouses_on_the_default()
    {
        await using var shop = new Shop();
        var admin = await shop.SignInAsync(Shop.AdminEmail, Shop.AdminPassword);
        var fields = System.Text.RegularExpressions.Regex.Matches(await admin.GetPageAsync(Configure), "<input [^>]*name=\"(Warehouses[^\"]+)\"[^>]*value=\"([^\"]*)\"")
            .ToDictionary(m => m.Groups[1].Value, m => m.Groups[2].Value);
        fields["DefaultDeadline"] = "23:59";
        await admin.PostFormAsync(Configure, fields);

        var guest = shop.Browse();
        Assert.Contains(BannerFor("23:59"), await guest.GetPageAsync(Backpack));
        Assert.Contains(BannerFor("23:59"), await guest.GetPageAsync(Poles));
    }

    [Fact]
    public async Task The_product_page_uses_the_cutoffs_saved_for_its_own_store()
    {
        await using var shop = new Shop();
        // This must run before the admin signs in and posts, so that the form is handled in the
        // first store's scope. The _OverrideForStore flags mark which values are saved for that
        // store.
        await shop.UseStoreScopeOfFirstStoreAsync();
        var admin = await shop.SignInAsync(Shop.AdminEmail, Shop.AdminPassword);
        await admin.PostFormAsync(Configure, new()
        {
            ["DefaultDeadline"] = "23:59",
            ["DefaultDeadline_OverrideForStore"] = "true",
            ["Warehouses[0].WarehouseId"] = "1",
            ["Warehouses[0].Deadline"] = "",
            ["Warehouses[1].WarehouseId"] = "2",
            ["Warehouses[1].Deadline"] = "00:00",
            ["Warehouses[1].Deadline_OverrideForStore"] = "true"
        });

        var guest = shop.Browse();
        Assert.Contains(BannerFor("23:59"), await guest.GetPageAsync(Backpack));
        Assert.Contains(BannerFor("00:00"), await guest.GetPageAsync(Poles));
    }
}
