/*
 * Drives the product description generator through a signed-in admin browser. ConfigureAsync saves
 * the provider, key, language and placeholder template. PromptAsync scrapes and HTML-decodes the
 * prompt that the product edit page fills in. GenerateAsync posts a prompt to one generator action
 * and returns both the status and the body. Tests that reach the AI API configure first; the page
 * and menu tests run on the install defaults. Each test builds its own Shop and disposes it
 * through await using, so saved settings and inserted rows never carry from one test to the next.
 */
using System.Net;
using System.Text.RegularExpressions;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Catalog;
using Nop.Data;

namespace Fendalia.Tests;

/// <summary>
/// 032: the Generate description button on the admin product page and the AI API (stubs/Outside
/// AiApi) writing the description from its prompt.
/// </summary>
public class AiDescriptionGeneratorTests
{
    /// <summary>
    /// The four placeholders are filled from the product's name, first category, attributes with
    /// values, and tags. The prompt test compares against this template filled for product 2, so a
    /// change here must change that expected string too.
    /// </summary>
    private const string Template = "Popiš {ProductName}. Kategorie: {Category}. Parametry: {Attributes}. Štítky: {Tags}.";

    /// <summary>
    /// The defaults are the key and provider that the successful generation test runs with. Tests
    /// pass another key or provider to reach the refused and Azure paths.
    /// </summary>
    private static async Task<Browser> ConfigureAsync(Shop shop, string apiKey = "ai-demo-key", string provider = "OpenAI")
    {
        // Awaited before the admin signs in, so the outside servers are up before any prompt is
        // posted.
        await OutsideServers.EnsureStartedAsync();
        var admin = await shop.SignInAsync(Shop.AdminEmail, Shop.AdminPassword);
        var saved = await admin.PostFormAsync("/Admin/AIDescriptionGenerator/Configure", new()
        {
            ["Provider"] = provider, ["ApiKey"] = apiKey, ["DefaultLanguage"] = "cs", ["PromptTemplate"] = Template, ["EnableAdminButton"] = "true"
        });
        // The saved-settings message is the only sign that the form was accepted. Without this
        // check, a rejected form would surface later as an unrelated mismatch.
        Assert.Contains("Nastavení pluginu bylo uloženo.", await saved.Content.ReadAsStringAsync());
        return admin;
    }

    /// <summary>
    /// The prompt the button's popup holds on the product's admin page.
    /// </summary>
    private static async Task<string> PromptAsync(Browser admin, int productId) =>
        WebUtility.HtmlDecode(Regex.Match(await admin.GetPageAsync($"/Admin/Product/Edit/{productId}"),
            "<textarea id=\"ai-description-prompt\"[^>]*>([^<]*)</textarea>").Groups[1].Value);

    /// <summary>
    /// Posts the prompt as the popup's Generate does; answers the status and the body.
    /// </summary>
    private static async Task<(HttpStatusCode Status, string Body)> GenerateAsync(Browser admin, string action, string prompt)
    {
        // The first path is the admin page whose form token goes with the post, and the third is
        // the action the post goes to. productId is fixed at 1, so every call is about the seeded
        // backpack, whatever prompt is passed.
        var response = await admin.PostFormAsync("/Admin/Product/Edit/1", new() { ["productId"] = "1", ["prompt"] = prompt },
            $"/Admin/AIDescriptionGenerator/{action}");
        // Both values are returned because a refused key still answers 200 with an error message
        // in the body. Checking the status alone would miss that failure.
        return (response.StatusCode, await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task The_product_page_offers_the_button_with_the_installed_prompt_filled_from_the_product()
    {
        await using var shop = new Shop();
        // There is no ConfigureAsync here, so the button, the fetch target and the prompt all come
        // from the install defaults.
        var admin = await shop.SignInAsync(Shop.AdminEmail, Shop.AdminPassword);
        var page = await admin.GetPageAsync("/Admin/Product/Edit/1");
        Assert.Contains("<button type=\"button\" id=\"ai-description-open\">Vygenerovat popis</button>", page);
        // With the default provider, the popup's script fetches the OpenAI action.
        Assert.Contains("fetch('/Admin/AIDescriptionGenerator/GenerateDescriptionUsingOpenAI'", page);
        var prompt = await PromptAsync(admin, 1);
        Assert.StartsWith("Vytvoř marketingový popis produktu určený pro e-shop.", prompt);
        // The installed template puts the name, the category, each attribute as "name: values" and
        // the tags into one line of the prompt.
        Assert.Contains("Název produktu: Horský batoh 30 l Kategorie: Batohy Parametry: Barva: Zelená, Modrá Klíčová slova: hory, turistika Popis", prompt);
    }

    [Fact]
    public async Task Generating_answers_the_html_description_without_its_code_fences()
    {
        await using var shop = new Shop();
        var admin = await ConfigureAsync(shop);
        // The prompt is taken from the page, so it is the configured Template filled for product
        // 1. Because the check uses Equal, any fence text left around the HTML would fail it.
        var (status, description) = await GenerateAsync(admin, "GenerateDescriptionUsingOpenAI", await PromptAsync(admin, 1));
        Assert.Equal(HttpStatusCode.OK, status);
        Assert.Equal("<p>Popiš Horský batoh 30 l.</p>\n<p>Kategorie: Batohy.</p>\n<p>Parametry: Barva: Zelená, Modrá.</p>\n<p>Štítky: hory, turistika.</p>", description);
    }

    [Fact]
    public async Task A_key_the_api_refuses_answers_the_localized_error_with_the_status()
    {
        await using var shop = new Shop();
        var admin = await ConfigureAsync(shop, apiKey: "wrong-key");
        // A refused key does not change the HTTP status. The reason reported by the API follows
        // the localized prefix in the body.
        Assert.Equal((HttpStatusCode.OK, "Popis se nepodařilo vygenerovat: Unauthorized"),
            await GenerateAsync(admin, "GenerateDescriptionUsingOpenAI", "Popiš batoh."));
    }

    [Fact]
    public async Task With_the_azure_provider_the_button_asks_the_azure_action_which_answers_not_implemented()
    {
        await using var shop = new Shop();
        var admin = await ConfigureAsync(shop, provider: "AzureOpenAI");
        // Saving the Azure provider changes which action the product page's script fetches.
        Assert.Contains("fetch('/Admin/AIDescriptionGenerator/GenerateDescriptionUsingAzure'", await admin.GetPageAsync("/Admin/Product/Edit/1"));
        // The Azure action answers a fixed notice paragraph, also with status 200.
        Assert.Equal((HttpStatusCode.OK, "<p><strong>Azure OpenAI zatím není podporováno.</strong></p>"),
            await GenerateAsync(admin, "GenerateDescriptionUsingAzure", "Popiš batoh."));
    }

    [Fact]
    public async Task The_configuration_page_saves_the_settings()
    {
        await using var shop = new Shop();
        // Non-default values are saved here so that the page read back below can show they were
        // stored and not just left at the defaults.
        var admin = await ConfigureAsync(shop, apiKey: "my-key", provider: "AzureOpenAI");
        var page = await admin.GetPageAsync("/Admin/AIDescriptionGenerator/Configure");
        Assert.Contains("<option selected=\"selected\" value=\"AzureOpenAI\">", page);
        Assert.Contains("<option selected=\"selected\" value=\"cs\">", page);
        Assert.Contains("name=\"ApiKey\" value=\"my-key\"", page);
        // The template appears with its braces intact right before the closing tag, so
        // placeholders are stored unfilled.
        Assert.Contains(Template + "</textarea>", page);
        Assert.Matches("<input type=\"checkbox\" checked=\"checked\"[^>]*name=\"EnableAdminButton\"", page);
    }

    [Fact]
    public async Task The_menu_entry_opens_the_configuration_page()
    {
        await using var shop = new Shop();
        var admin = await shop.SignInAsync(Shop.AdminEmail, Shop.AdminPassword);
        var menu = await admin.GetPageAsync("/Admin");
        // The regex allows whitespace and li attributes between the menu span and the link. This
        // ties the entry to its child link, not just to any link on the page.
        Assert.Matches("<span class=\"fas fa-robot\">AI generátor popisů</span>\\s*<ul>\\s*<li[^>]*>\\s*<a href=\"/Admin/AIDescriptionGenerator/Configure\"", menu);
        Assert.Contains("<h1>AI generátor popisů</h1>", await admin.GetPageAsync("/Admin/AIDescriptionGenerator/Configure"));
    }

    [Fact]
    public async Task The_prompt_takes_the_first_category_and_every_attribute_with_its_values()
    {
        await using var shop = new Shop();
        var admin = await ConfigureAsync(shop);
        // The rows are inserted through the shop's own repositories, so the admin page reads them
        // on its next request.
        await shop.WithServicesAsync(async services =>
        {
            // This gives product 2 one more category mapping. The expected prompt still names a
            // single category.
            await services.GetRequiredService<IRepository<ProductCategory>>().InsertAsync(new ProductCategory { ProductId = 2, CategoryId = 3 });
            var material = new ProductAttribute { Name = "Materiál" };
            await services.GetRequiredService<IRepository<ProductAttribute>>().InsertAsync(material);
            var mappings = services.GetRequiredService<IRepository<ProductAttributeMapping>>();
            var values = services.GetRequiredService<IRepository<ProductAttributeValue>>();
            // Materiál gets display order 1 and the existing attribute 1 gets order 2. Each
            // attribute's values are joined by ", ", and the attributes are joined the same way,
            // giving "Materiál: Hliník, Karbon, Barva: Černá".
            foreach (var (attributeId, names) in new[] { (material.Id, new[] { "Hliník", "Karbon" }), (1, new[] { "Černá" }) })
            {
                var mapping = new ProductAttributeMapping { ProductId = 2, ProductAttributeId = attributeId, DisplayOrder = attributeId == 1 ? 2 : 1 };
                await mappings.InsertAsync(mapping);
                foreach (var name in names)
                    await values.InsertAsync(new ProductAttributeValue { ProductAttributeMappingId = mapping.Id, Name = name });
            }
        });

        // Product 2 has no tags, so the Tags placeholder becomes empty and leaves "Štítky: ." in
        // the prompt.
        Assert.Equal("Popiš Trekové hole. Kategorie: Outdoor. Parametry: Materiál: Hliník, Karbon, Barva: Černá. Štítky: .", await PromptAsync(admin, 2));
    }
}
