using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace Fendalia.Tests;

/// <summary>
/// 005 and 007: configured with the suggest API's address and token, the storefront pages carry
/// the script that asks the API from the browser.
/// </summary>
public class AutocompleteTests
{
    private static readonly string ApiUrl = OutsideServers.Address + "/suggest";
    private const string Token = "suggest-demo-token";

    private static async Task<Browser> ConfigureAsync(Shop shop, string controller, bool enabled, string token)
    {
        var admin = await shop.SignInAsync(Shop.AdminEmail, Shop.AdminPassword);
        var saved = await admin.PostFormAsync($"/Admin/{controller}/Configure", new()
        {
            ["AutocompleteEnabled"] = enabled ? "true" : "false",
            ["ApiUrl"] = ApiUrl,
            ["AuthorizationToken"] = token
        });
        Assert.Contains("Nastavení pluginu bylo uloženo.", await saved.Content.ReadAsStringAsync());
        return admin;
    }

    /// <summary>
    /// Calls the suggest API the way the page's script does, with the address and token it holds.
    /// </summary>
    private static async Task<JsonElement> SuggestFromPageAsync(string page, string kind, string query)
    {
        // Singleline lets the lazy match span the lines between the fetch address and the bearer
        // header in the script.
        var script = Regex.Match(page, $"fetch\\('([^']+/api/{kind}/suggest)'.*?'Authorization': 'Bearer ([^']+)'", RegexOptions.Singleline);
        Assert.True(script.Success);
        using var client = new HttpClient();
        // The same JSON body the script sends: the query and a limit of 15.
        var request = new HttpRequestMessage(HttpMethod.Post, script.Groups[1].Value) { Content = JsonContent.Create(new { query, limit = 15 }) };
        request.Headers.Add("Authorization", "Bearer " + script.Groups[2].Value);
        var response = await client.SendAsync(request);
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return await response.Content.ReadFromJsonAsync<JsonElement>();
    }

    [Fact]
    public async Task Address_pages_carry_the_address_script_whose_api_suggests_city_zip_and_region()
    {
        await OutsideServers.EnsureStartedAsync();
        await using var shop = new Shop();
        await ConfigureAsync(shop, "AddressAutocomplete", true, Token);
        var customer = await shop.SignInAsync(Shop.CustomerEmail, Shop.CustomerPassword);
        // Checkout pages need a non-empty cart.
        await customer.AddToCartAsync("/horsky-batoh-30-l", 1, 1);

        // The address script appears only on pages with an address form, not on the home page.
        Assert.DoesNotContain("/api/address/suggest", await customer.GetPageAsync("/"));
        Assert.Contains("/api/address/suggest", await customer.GetPageAsync("/customer/addressadd"));
        var checkout = await customer.GetPageAsync("/checkout/billingaddress");
        Assert.Contains("id=\"BillingNewAddress_Address1\"", checkout);

        var suggestion = (await SuggestFromPageAsync(checkout, "address", "kounicova brno"))[0];
        Assert.Equal("602 00", suggestion.GetProperty("zipCode").GetString());
        Assert.Equal("Brno", suggestion.GetProperty("city").GetString());
        Assert.Equal("Jihomoravský kraj", suggestion.GetProperty("region").GetString());
        // The answered region must be an option of the region select, so the script can pick it.
        Assert.Contains(">Jihomoravský kraj</option>", checkout);
    }

    [Fact]
    public async Task Every_public_page_carries_the_company_script_whose_api_suggests_name_and_ico()
    {
        await OutsideServers.EnsureStartedAsync();
        await using var shop = new Shop();
        var admin = await ConfigureAsync(shop, "CompanyAutocomplete", true, Token);
        // Admin pages get no company script. Public pages do, even for a guest.
        Assert.DoesNotContain("/api/company/suggest", await admin.GetPageAsync("/Admin/Plugin/List"));

        var page = await shop.Browse().GetPageAsync("/horsky-batoh-30-l");
        var suggestion = (await SuggestFromPageAsync(page, "company", "horská"))[0];
        Assert.Equal("Horská výstroj s.r.o.", suggestion.GetProperty("name").GetString());
        Assert.Equal("27604977", suggestion.GetProperty("ico").GetString());
    }

    [Fact]
    public async Task No_script_is_added_while_turned_off_or_without_a_token()
    {
        await using var shop = new Shop();
        await ConfigureAsync(shop, "AddressAutocomplete", false, Token);
        // The address script is off while holding a token, and the company script is on with an
        // empty token. Neither may add its script.
        await ConfigureAsync(shop, "CompanyAutocomplete", true, "");
        var customer = await shop.SignInAsync(Shop.CustomerEmail, Shop.CustomerPassword);
        await customer.AddToCartAsync("/horsky-batoh-30-l", 1, 1);

        var page = await customer.GetPageAsync("/checkout/billingaddress");
        Assert.DoesNotContain("/api/address/suggest", page);
        Assert.DoesNotContain("/api/company/suggest", page);
    }
}
