/*
 * Checks that the plugin's admin menu entry links to its configuration page, then uninstalls the
 * plugin and confirms that its texts are gone.
 */
using Microsoft.Extensions.DependencyInjection;
using Nop.Services.Localization;

namespace Fendalia.Tests;

/// <summary>
/// 030: the menu entry leads to the configuration page; uninstalling removes the part's texts.
/// </summary>
public class InfraCoreTests
{
    [Fact]
    public async Task The_menu_entry_opens_the_configuration_page_and_uninstall_removes_the_texts()
    {
        await using var shop = new Shop();
        var admin = await shop.SignInAsync(Shop.AdminEmail, Shop.AdminPassword);
        Assert.Contains("<a href=\"/Admin/InfraCore/Configure\" class=\"fas fa-cog\">Konfigurace</a>", await admin.GetPageAsync("/Admin"));
        Assert.Contains("<h1>InfraCore</h1>", await admin.GetPageAsync("/Admin/InfraCore/Configure"));

        // Posts the systemName from the plugin list page to the Uninstall action.
        await admin.PostFormAsync("/Admin/Plugin/List", new() { ["systemName"] = "Fendalia.Plugin.Widget.InfraCore" }, "/Admin/Plugin/Uninstall");
        await shop.WithServicesAsync(async services =>
        {
            const string key = "Plugins.Misc.InfraCore.Menu.Title";
            // Asking for the menu title in language 1 returns the key itself, which is what the
            // lookup answers once the resource no longer exists.
            Assert.Equal(key, await services.GetRequiredService<ILocalizationService>().GetResourceAsync(key, 1));
        });
    }
}
