/*
 * Checks two shared host behaviours of the installed plugins. One is that a plugin's text resource
 * is loaded in both Czech and English, and a customer page follows the language the customer
 * switches to. The other is that the admin menu groups the vendor's plugins under a single node
 * that comes before the third-party plugins node.
 */
using Nop.Core.Domain.Localization;
using Nop.Data;
using Nop.Services.Localization;
using Microsoft.Extensions.DependencyInjection;

namespace Fendalia.Tests;

public class HostTests
{
    [Fact]
    public async Task Installing_a_part_loads_its_texts_in_both_languages_and_a_page_shows_the_customers_language()
    {
        await using var shop = new Shop();
        await shop.WithServicesAsync(async services =>
        {
            var languages = services.GetRequiredService<IRepository<Language>>().Table.ToList();
            var localization = services.GetRequiredService<ILocalizationService>();
            // Resolves each language's Id by its culture from the Language table, so the check
            // does not depend on the order in which languages were seeded.
            Assert.Equal("Uživatelské jméno", await localization.GetResourceAsync("Plugins.Widgets.SimpleUserAccount.UserName", languages.Single(l => l.LanguageCulture == "cs-CZ").Id));
            Assert.Equal("User name", await localization.GetResourceAsync("Plugins.Widgets.SimpleUserAccount.UserName", languages.Single(l => l.LanguageCulture == "en-US").Id));
        });

        var customer = await shop.SignInAsync(Shop.CustomerEmail, Shop.CustomerPassword);
        Assert.Contains("Uživatelské jméno: jnovak", await customer.GetPageAsync("/customer/info"));
        // Requesting /changelanguage/2 switches the signed-in customer's language; the next page
        // load shows the English label.
        await customer.GetPageAsync("/changelanguage/2?returnUrl=/customer/info");
        Assert.Contains("User name: jnovak", await customer.GetPageAsync("/customer/info"));
    }

    [Fact]
    public async Task Admin_menu_holds_one_FENDALIA_node_before_third_party_plugins_with_each_parts_configure_link()
    {
        await using var shop = new Shop();
        var admin = await shop.SignInAsync(Shop.AdminEmail, Shop.AdminPassword);
        var page = await admin.GetPageAsync("/Admin");

        var vendor = page.IndexOf("data-system-name=\"FENDALIA\"", StringComparison.Ordinal);
        Assert.True(vendor >= 0);
        // IndexOf equal to LastIndexOf means the vendor attribute occurs exactly once on the page.
        Assert.Equal(vendor, page.LastIndexOf("data-system-name=\"FENDALIA\"", StringComparison.Ordinal));
        var thirdParty = page.IndexOf("data-system-name=\"Third party plugins\"", StringComparison.Ordinal);
        var entry = page.IndexOf("data-system-name=\"Fendalia.Plugin.Widgets.ShippingDeadline\"", StringComparison.Ordinal);
        // Because IndexOf gives -1 when a node is missing, this ordering also fails when either
        // the plugin entry or the third-party node is absent.
        Assert.True(vendor < entry && entry < thirdParty);
        Assert.Contains("<a href=\"/Admin/ShippingDeadline/Configure\" class=\"fas fa-cog\">Konfigurace</a>", page);
    }
}
