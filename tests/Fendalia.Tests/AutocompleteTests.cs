/*
 * Checks that the address and company autocomplete plug-ins, once configured through their admin
 * forms, add a suggest script to the right shop pages, and that posting to the shop's own suggest
 * action returns the expected suggestions. Each test builds a fresh Shop, configures it as admin
 * through ConfigureAsync, then reads pages as a signed-in customer or an anonymous visitor.
 * SuggestFromPageAsync needs the page HTML already fetched, because it checks that HTML before it
 * posts. Only the tests that reach the suggest API call OutsideServers.EnsureStartedAsync first.
 */
using System.Text.Json;

namespace Fendalia.Tests;

/// <summary>
/// 005 and 007: configured with the suggest API's address and token, the storefront pages carry
/// the script that asks the API through the plug-in's own storefront action, which holds the token.
/// </summary>
public class AutocompleteTests
{
    /// <summary>
    /// Both plug-ins are pointed at the suggest endpoint under OutsideServers.Address, so their
    /// server-side calls land on the outside servers.
    /// </summary>
    private static readonly string ApiUrl = OutsideServers.Address + "/suggest";
    private const string Token = "suggest-demo-token";
    private const string AddressSuggest = "/AddressAutocompletePublic/Suggest";
    private const string CompanySuggest = "/CompanyAutocompletePublic/Suggest";

    /// <summary>
    /// Signs in as admin and posts the Configure form of the named controller, then asserts the
    /// Czech saved message. It returns the admin browser so a caller can go on in that session. An
    /// empty token is sent as an empty form value.
    /// </summary>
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
    /// Asks for suggestions the way the page's script does: the page holds no token, only the
    /// shop's action that the script posts its JSON body to.
    /// </summary>
    private static async Task<JsonElement> SuggestFromPageAsync(Browser visitor, string page, string action, string query)
    {
        // The token must not appear anywhere in the HTML. The script may only call the shop's own
        // action, so the test fails if the fetch call targets anything else.
        Assert.DoesNotContain(Token, page);
        Assert.Contains($"fetch('{action}'", page);
        // The caller takes element [0] of the result, so the action must return at least one
        // suggestion for the query.
        return await visitor.PostJsonAsync(action, new { query, limit = 15 });
    }

    [Fact]
    public async Task Address_pages_carry_the_address_script_whose_api_suggests_city_zip_and_region()
    {
        await OutsideServers.EnsureStartedAsync();
        await using var shop = new Shop();
        await ConfigureAsync(shop, "AddressAutocomplete", true, Token);
        var customer = await shop.SignInAsync(Shop.CustomerEmail, Shop.CustomerPassword);
        await customer.AddToCartAsync("/horsky-batoh-30-l", 1, 1);

        // The home page must not get the address script; the address-entry pages checked next
        // must.
        Assert.DoesNotContain(AddressSuggest, await customer.GetPageAsync("/"));
        Assert.Contains(AddressSuggest, await customer.GetPageAsync("/customer/addressadd"));
        var checkout = await customer.GetPageAsync("/checkout/billingaddress");
        Assert.Contains("id=\"BillingNewAddress_Address1\"", checkout);

        var suggestion = (await SuggestFromPageAsync(customer, checkout, AddressSuggest, "kounicova brno"))[0];
        Assert.Equal("602 00", suggestion.GetProperty("zipCode").GetString());
        Assert.Equal("Brno", suggestion.GetProperty("city").GetString());
        Assert.Equal("Jihomoravský kraj", suggestion.GetProperty("region").GetString());
        // The region text returned by the API must also be an option in the checkout page's region
        // list.
        Assert.Contains(">Jihomoravský kraj</option>", checkout);
    }

    [Fact]
    public async Task Every_public_page_carries_the_company_script_whose_api_suggests_name_and_ico()
    {
        await OutsideServers.EnsureStartedAsync();
        await using var shop = new Shop();
        var admin = await ConfigureAsync(shop, "CompanyAutocomplete", true, Token);
        // Admin pages must not carry the company script, although every public page does.
        Assert.DoesNotContain(CompanySuggest, await admin.GetPageAsync("/Admin/Plugin/List"));

        // Browse gives a visitor who is not signed in, so the company script and its action must
        // work without a login.
        var visitor = shop.Browse();
        var page = await visitor.GetPageAsync("/horsky-batoh-30-l");
        var suggestion = (await SuggestFromPageAsync(visitor, page, CompanySuggest, "horská"))[0];
        Assert.Equal("Horská výstroj s.r.o.", suggestion.GetProperty("name").GetString());
        Assert.Equal("27604977", suggestion.GetProperty("ico").GetString());
    }

    [Fact]
    public async Task No_script_is_added_while_turned_off_or_without_a_token()
    {
        // No outside servers are started: with the address plug-in off and the company token
        // empty, nothing may call the API.
        await using var shop = new Shop();
        await ConfigureAsync(shop, "AddressAutocomplete", false, Token);
        // The company plug-in is enabled, but an empty token alone must keep its script off the
        // page.
        await ConfigureAsync(shop, "CompanyAutocomplete", true, "");
        var customer = await shop.SignInAsync(Shop.CustomerEmail, Shop.CustomerPassword);
        await customer.AddToCartAsync("/horsky-batoh-30-l", 1, 1);

        var page = await customer.GetPageAsync("/checkout/billingaddress");
        Assert.DoesNotContain(AddressSuggest, page);
        Assert.DoesNotContain(CompanySuggest, page);
    }
}
