/*
 * Tests the home-page wishlist block as it appears to a signed-in customer. Each test builds a
 * fresh shop and fills the customer's wishlist through CustomerWithWishlistAsync. It then switches
 * the plugin on through the admin Configure form, either globally or for the first store's scope.
 * Finally it reads the rendered home page as plain HTML.
 */
namespace Fendalia.Tests;

/// <summary>
/// 036: the home page shows the customer's wishlist products when the admin has turned it on.
/// </summary>
public class HomePageFavoritesTests
{
    private const string Configure = "/Admin/HomePageFavorites/Configure";

    /// <summary>
    /// Signs in the seeded customer and adds the head lamp and the backpack. Both go through
    /// AddToCartAsync with the same trailing argument, so both end up in the list the home page
    /// later renders.
    /// </summary>
    private static async Task<Browser> CustomerWithWishlistAsync(Shop shop)
    {
        var customer = await shop.SignInAsync(Shop.CustomerEmail, Shop.CustomerPassword);
        // The head lamp has no picture and a slug that is not made from its name.
        await customer.AddToCartAsync("/celovka-usb-c", 3, 2);
        await customer.AddToCartAsync("/horsky-batoh-30-l", 1, 2);
        return customer;
    }

    [Fact]
    public async Task Wishlist_products_show_on_the_home_page_with_picture_link_and_top_level_category_once_turned_on()
    {
        await using var shop = new Shop();
        var customer = await CustomerWithWishlistAsync(shop);
        // Checked before the setting is saved, so a block that showed without being enabled would
        // fail here.
        Assert.DoesNotContain("home-page-favorites", await customer.GetPageAsync("/"));

        var admin = await shop.SignInAsync(Shop.AdminEmail, Shop.AdminPassword);
        var saved = await admin.PostFormAsync(Configure, new() { ["Enabled"] = "true" });
        // The Czech confirmation text is the only sign the form was accepted; PostFormAsync's
        // answer is not checked otherwise.
        Assert.Contains("Nastavení pluginu bylo uloženo.", await saved.Content.ReadAsStringAsync());

        var home = await customer.GetPageAsync("/");
        Assert.Contains("<a href=\"/celovka-usb-c\" class=\"title\">Čelovka 300 lm</a>", home);
        // The head lamp has no picture, so its entry falls back to the default image's 360-pixel
        // thumbnail.
        Assert.Contains("<img src=\"/images/thumbs/default-image_360.png\"", home);
        Assert.Contains("<a href=\"/horsky-batoh-30-l\" class=\"title\">Horský batoh 30 l</a>", home);
        Assert.Contains("images/thumbs/0000001_360.png", home);
        // The category span carries the top-level category's id and name, Outdoor with id 1,
        // rather than the product's own deeper category.
        Assert.Contains("<span class=\"category\" data-category-id=\"1\">Outdoor</span>", home);

        // The administrator's wishlist is empty.
        Assert.DoesNotContain("home-page-favorites", await admin.GetPageAsync("/"));
    }

    [Fact]
    public async Task The_home_page_follows_the_setting_saved_for_its_own_store()
    {
        await using var shop = new Shop();
        var customer = await CustomerWithWishlistAsync(shop);
        // Switches the admin to the first store's scope before signing in, so the Configure form
        // below is saved for that store.
        await shop.UseStoreScopeOfFirstStoreAsync();
        var admin = await shop.SignInAsync(Shop.AdminEmail, Shop.AdminPassword);
        // Enabled_OverrideForStore marks the value as store-specific; the home page, served for
        // that store, must pick it up.
        await admin.PostFormAsync(Configure, new() { ["Enabled"] = "true", ["Enabled_OverrideForStore"] = "true" });

        Assert.Contains("home-page-favorites", await customer.GetPageAsync("/"));
    }
}
