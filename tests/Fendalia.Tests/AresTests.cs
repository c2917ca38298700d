/*
 * Calls the public company lookup /AresForm/GetByIco as a guest and checks the JSON it answers,
 * including the failure messages. It then turns the plugin on from the admin page and checks which
 * customer pages pull in its stylesheet and scripts. LookupAsync passes the query string through
 * as given, so each test picks between the ico and vat parameters. The last test also reads the
 * customer and address attribute tables to confirm that install left one IČO attribute in each.
 */
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Data;

namespace Fendalia.Tests;

/// <summary>
/// 006: company details by IČO from the business register, and the scripts that use them.
/// </summary>
public class AresTests
{
    private static async Task<JsonElement> LookupAsync(Browser browser, string query) =>
        JsonDocument.Parse(await browser.GetPageAsync("/AresForm/GetByIco?" + query)).RootElement;

    [Fact]
    public async Task The_public_lookup_answers_company_details_for_an_ico_or_a_czech_vat_number()
    {
        // Needed only by the lookup tests; the page test below never calls the lookup.
        await OutsideServers.EnsureStartedAsync();
        await using var shop = new Shop();
        var guest = shop.Browse();

        var found = await LookupAsync(guest, "ico=27604977");
        Assert.True(found.GetProperty("success").GetBoolean());
        var data = found.GetProperty("data");
        Assert.Equal("Horská výstroj s.r.o.", data.GetProperty("companyName").GetString());
        // The answered VAT number is CZ followed by the same eight digits as the IČO.
        Assert.Equal("CZ27604977", data.GetProperty("dic").GetString());
        Assert.Equal("Vodičkova", data.GetProperty("street").GetString());
        Assert.Equal("681/14", data.GetProperty("houseNumber").GetString());
        Assert.Equal("Praha", data.GetProperty("city").GetString());
        // The country comes back as a shop country id, not a name, so the forms can select it
        // directly.
        Assert.Equal(1, data.GetProperty("countryId").GetInt32());

        // A CZ-prefixed VAT number is accepted in place of an IČO.
        var byVat = await LookupAsync(guest, "vat=CZ04567890");
        Assert.Equal("Jan Novák - Outdoor", byVat.GetProperty("data").GetProperty("companyName").GetString());
    }

    [Fact]
    public async Task An_invalid_or_unknown_ico_answers_failure_with_its_message()
    {
        await OutsideServers.EnsureStartedAsync();
        await using var shop = new Shop();
        var guest = shop.Browse();

        var unknown = await LookupAsync(guest, "ico=11111111");
        Assert.False(unknown.GetProperty("success").GetBoolean());
        Assert.Equal("Subjekt nenalezen.", unknown.GetProperty("message").GetString());
        // A four-digit IČO also fails; only the success flag is checked here.
        Assert.False((await LookupAsync(guest, "ico=1234")).GetProperty("success").GetBoolean());
        // A VAT number without the CZ prefix answers the message asking for an IČO or a Czech VAT
        // number.
        Assert.Equal("Zadejte IČO nebo české DIČ (CZ…).", (await LookupAsync(guest, "vat=SK2020")).GetProperty("message").GetString());
    }

    [Fact]
    public async Task Turned_on_the_forms_get_the_lookup_style_and_script_and_install_ensured_the_ico_attributes()
    {
        await using var shop = new Shop();
        var admin = await shop.SignInAsync(Shop.AdminEmail, Shop.AdminPassword);
        var customer = await shop.SignInAsync(Shop.CustomerEmail, Shop.CustomerPassword);
        // Filling the cart lets the customer open the checkout billing address page later.
        await customer.AddToCartAsync("/horsky-batoh-30-l", 1, 1);
        // While the plugin is off, the customer info page carries no lookup stylesheet.
        Assert.DoesNotContain("ares-lookup.css", await customer.GetPageAsync("/customer/info"));

        await admin.PostFormAsync("/Admin/Ares/Configure", new() { ["Enabled"] = "true" });
        var info = await customer.GetPageAsync("/customer/info");
        Assert.Contains("Presentation/Styles/ares-lookup.css", info);
        Assert.Contains("Presentation/Scripts/ares-forms.js", info);
        // The address script is added only where an address is entered, such as the billing
        // address step, not on the customer info page.
        Assert.DoesNotContain("ares-address.js", info);
        Assert.Contains("Presentation/Scripts/ares-address.js", await customer.GetPageAsync("/checkout/billingaddress"));
        // The script file is served from the plugin's folder with a JavaScript content type.
        Assert.Equal("text/javascript", (await customer.GetAsync("/Plugins/Fendalia.Plugin.Misc.Ares/Presentation/Scripts/ares-address.js")).Content.Headers.ContentType!.MediaType);

        await shop.WithServicesAsync(services =>
        {
            // Single fails on zero matches and on duplicates, so install must add this attribute
            // exactly once.
            Assert.Single(services.GetRequiredService<IRepository<CustomerAttribute>>().Table, a => a.Name == "IČO");
            Assert.Single(services.GetRequiredService<IRepository<AddressAttribute>>().Table, a => a.Name == "IČO");
            return Task.CompletedTask;
        });
    }
}
