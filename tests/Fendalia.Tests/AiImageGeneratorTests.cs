/*
 * Exercises the category image generator as an admin. ConfigureAsync saves the key, template,
 * model and size. PromptAsync scrapes the prefilled prompt. PreviewAsync and PreviewImageAsync
 * call the preview action and decode its base64 PNG. PostAsync and PostJsonAsync post to the other
 * actions, and PictureAsync reads what a category stores through the shop's services. Previews
 * store nothing, so tests compare a preview's bytes with stored bytes to show that bulk or indexed
 * generation drew from the same prompt. AddCategoriesAsync grows the three seeded categories to
 * seven for the limit tests.
 */
using System.Buffers.Binary;
using System.Net;
using System.Text.Json;
using System.Text.RegularExpressions;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Catalog;
using Nop.Services.Catalog;
using Nop.Services.Media;

namespace Fendalia.Tests;

/// <summary>
/// 033: category pictures drawn by the AI API (stubs/Outside AiApi), from the admin category
/// page with a preview, or for several categories at once from the category list.
/// </summary>
public class AiImageGeneratorTests
{
    /// <summary>
    /// The defaults give a small 256x256 image from dall-e-2. The size test overrides size and
    /// model to see which one wins.
    /// </summary>
    private static async Task<Browser> ConfigureAsync(Shop shop, string apiKey = "ai-demo-key", string model = "dall-e-2", string size = "256x256")
    {
        await OutsideServers.EnsureStartedAsync();
        var admin = await shop.SignInAsync(Shop.AdminEmail, Shop.AdminPassword);
        var saved = await admin.PostFormAsync("/Admin/AIImageGenerator/Configure", new()
        {
            ["ApiKey"] = apiKey, ["PromptTemplate"] = "Obrázek {Category}: {Description} ({Keywords})", ["EnableAdminButton"] = "true",
            ["OpenAIModel"] = model, ["ImageSize"] = size
        });
        Assert.Contains("Nastavení pluginu bylo uloženo.", await saved.Content.ReadAsStringAsync());
        return admin;
    }

    /// <summary>
    /// The prompt the button's popup holds on the category's admin page.
    /// </summary>
    private static async Task<string> PromptAsync(Browser admin, int categoryId) =>
        WebUtility.HtmlDecode(Regex.Match(await admin.GetPageAsync($"/Admin/Category/Edit/{categoryId}"),
            "<textarea id=\"ai-image-prompt\"[^>]*>([^<]*)</textarea>").Groups[1].Value);

    /// <summary>
    /// The preview is a GET with the prompt in the query string. EscapeDataString keeps spaces,
    /// colons, parentheses and non-ASCII letters from breaking the URL.
    /// </summary>
    private static async Task<JsonElement> PreviewAsync(Browser admin, int categoryId, string prompt) =>
        JsonDocument.Parse(await admin.GetPageAsync($"/Admin/AIImageGenerator/GenerateCategoryImageUsingOpenAI?categoryId={categoryId}&prompt={Uri.EscapeDataString(prompt)}")).RootElement;

    /// <summary>
    /// GetProperty throws if imageBase64 is absent, so a failed preview stops the test here rather
    /// than comparing empty bytes.
    /// </summary>
    private static async Task<byte[]> PreviewImageAsync(Browser admin, int categoryId, string prompt) =>
        Convert.FromBase64String((await PreviewAsync(admin, categoryId, prompt)).GetProperty("imageBase64").GetString()!);

    /// <summary>
    /// Posts to the part's action with the antiforgery token of an admin page, as its scripts do.
    /// </summary>
    private static async Task<HttpResponseMessage> PostAsync(Browser admin, string action, Dictionary<string, string> fields) =>
        await admin.PostFormAsync("/Admin/Category/Edit/1", fields, $"/Admin/AIImageGenerator/{action}");

    /// <summary>
    /// The body is parsed as JSON because these actions answer success together with errors or
    /// error, not a status code alone.
    /// </summary>
    private static async Task<JsonElement> PostJsonAsync(Browser admin, string action, Dictionary<string, string> fields) =>
        JsonDocument.Parse(await (await PostAsync(admin, action, fields)).Content.ReadAsStringAsync()).RootElement;

    /// <summary>
    /// The category's picture id and stored bytes (null without a picture).
    /// </summary>
    private static async Task<(int Id, byte[]? Bytes)> PictureAsync(Shop shop, int categoryId)
    {
        (int, byte[]?) picture = default;
        // The services are only available inside the callback, so the result is written to the
        // local tuple and returned after the callback completes.
        await shop.WithServicesAsync(async services =>
        {
            var id = (await services.GetRequiredService<ICategoryService>().GetCategoryByIdAsync(categoryId)).PictureId;
            // A PictureId of 0 means the category has no picture, so the picture service is not
            // asked at all. The ?. turns a missing binary row into null bytes.
            picture = (id, id == 0 ? null : (await services.GetRequiredService<IPictureService>().GetPictureBinaryByPictureIdAsync(id))?.BinaryData);
        });
        return picture;
    }

    /// <summary>
    /// Four more categories (ids 4 to 7) beside the three of the seed.
    /// </summary>
    private static Task AddCategoriesAsync(Shop shop) => shop.WithServicesAsync(async services =>
    {
        // Inserted right after the three seeded categories, these take ids 4 to 7. They are
        // published, so the id-ordered actions see them.
        for (var i = 4; i <= 7; i++)
            await services.GetRequiredService<ICategoryService>().InsertCategoryAsync(new Category { Name = $"Kategorie {i}", Published = true });
    });

    /// <summary>
    /// A PNG starts with an 8-byte signature, then the IHDR chunk's 4-byte length and 4-byte type.
    /// The width therefore sits at byte 16 as a big-endian int; for a 512-pixel-wide image those
    /// bytes are 00 00 02 00.
    /// </summary>
    private static int Width(byte[] png) => BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(16));

    [Fact]
    public async Task Turned_on_the_category_pages_show_the_generate_buttons_with_the_prompt_filled_from_the_category()
    {
        await using var shop = new Shop();
        var admin = await shop.SignInAsync(Shop.AdminEmail, Shop.AdminPassword);
        // Before the plugin is configured, the admin button is off, so neither the category page
        // nor the list page carries the buttons.
        Assert.DoesNotContain("ai-image-open", await admin.GetPageAsync("/Admin/Category/Edit/2"));
        Assert.DoesNotContain("ai-images-all", await admin.GetPageAsync("/Admin/Category/List"));

        await ConfigureAsync(shop);
        Assert.Contains("<button type=\"button\" id=\"ai-image-open\">Vygenerovat obrázek</button>", await admin.GetPageAsync("/Admin/Category/Edit/2"));
        // The saved template is filled from category 2's name, description and keywords.
        Assert.Equal("Obrázek Batohy: Batohy na túry. (batoh, túra)", await PromptAsync(admin, 2));
        var list = await admin.GetPageAsync("/Admin/Category/List");
        Assert.Contains("<button type=\"button\" id=\"ai-images-all\">Vygenerovat obrázky všem kategoriím</button>", list);
        Assert.Contains("<button type=\"button\" id=\"ai-images-one-by-one\">Vygenerovat obrázky kategorii po kategorii</button>", list);
    }

    [Fact]
    public async Task The_preview_answers_a_png_for_the_prompt_and_saves_nothing()
    {
        await using var shop = new Shop();
        var admin = await ConfigureAsync(shop);
        var png = await PreviewImageAsync(admin, 2, await PromptAsync(admin, 2));
        // The first eight bytes, read as characters, must match the PNG signature.
        Assert.Equal("\x89PNG\r\n\x1a\n", string.Concat(png.Take(8).Select(b => (char)b)));
        // Id 0 shows that the preview stored no picture on the category.
        Assert.Equal(0, (await PictureAsync(shop, 2)).Id);
        // An unknown category gives success false inside an ordinary JSON answer, not an HTTP
        // error.
        Assert.False((await PreviewAsync(admin, 99, "Obrázek")).GetProperty("success").GetBoolean());
    }

    [Fact]
    public async Task Confirming_a_preview_makes_it_the_category_picture_in_place_of_the_old_one()
    {
        await using var shop = new Shop();
        var admin = await ConfigureAsync(shop);
        // Previews the prompt, confirms those exact bytes, checks that the category now stores
        // them, and returns the new picture id.
        async Task<int> ConfirmAsync(string prompt)
        {
            var png = await PreviewImageAsync(admin, 2, prompt);
            Assert.True((await PostJsonAsync(admin, "ConfirmCategoryImage", new() { ["categoryId"] = "2", ["imageBase64"] = Convert.ToBase64String(png) }))
                .GetProperty("success").GetBoolean());
            var (id, bytes) = await PictureAsync(shop, 2);
            Assert.Equal(png, bytes);
            return id;
        }

        var first = await ConfirmAsync("Batohy v horách");
        var second = await ConfirmAsync("Batohy u moře");
        // Each confirm creates a new picture row, so the two ids differ.
        Assert.NotEqual(first, second);
        // The first picture's thumbnail is no longer served after the second confirm, so the old
        // picture is removed, not merely unlinked.
        Assert.Equal(HttpStatusCode.NotFound, (await admin.GetAsync($"/images/thumbs/{first}_100.png")).StatusCode);
        Assert.Equal("image/png", (await admin.GetAsync($"/images/thumbs/{second}_100.png")).Content.Headers.ContentType!.MediaType);
        // On confirm, an unknown category answers 404, unlike the preview's JSON failure.
        Assert.Equal(HttpStatusCode.NotFound, (await PostAsync(admin, "ConfirmCategoryImage", new() { ["categoryId"] = "99", ["imageBase64"] = "AA==" })).StatusCode);
    }

    [Fact]
    public async Task Generating_for_all_categories_draws_the_first_three_by_id_each_from_its_own_prompt()
    {
        await using var shop = new Shop();
        var admin = await ConfigureAsync(shop);
        await AddCategoriesAsync(shop);
        var answer = await PostJsonAsync(admin, "GenerateImagesForAllCategories", new());
        Assert.True(answer.GetProperty("success").GetBoolean());
        Assert.Empty(answer.GetProperty("errors").EnumerateArray());

        var pictures = new Dictionary<int, byte[]>();
        // The positional pattern keeps only categories whose picture id is above 0 and binds their
        // bytes.
        for (var id = 1; id <= 7; id++)
            if (await PictureAsync(shop, id) is (> 0, var bytes))
                pictures[id] = bytes!;
        // Of the seven categories, only ids 1, 2 and 3 got pictures, so one call draws at most
        // three, taken in id order.
        Assert.Equal(new[] { 1, 2, 3 }, pictures.Keys);
        // Category 2's stored picture equals a fresh preview of its own prompt. This works because
        // the tests rely on the same prompt giving the same image.
        Assert.Equal(await PreviewImageAsync(admin, 2, await PromptAsync(admin, 2)), pictures[2]);
        // Three distinct base64 strings show that each category was drawn from a different prompt.
        Assert.Equal(3, pictures.Values.Select(Convert.ToBase64String).Distinct().Count());
    }

    [Fact]
    public async Task Generating_by_index_draws_the_category_at_that_place_in_id_order()
    {
        await using var shop = new Shop();
        var admin = await ConfigureAsync(shop);
        // Index 1 is the second category in id order, category 2. Category 3 keeps no picture.
        Assert.True((await PostJsonAsync(admin, "GenerateImageForCategoryByIndex", new() { ["index"] = "1" })).GetProperty("success").GetBoolean());
        Assert.Equal(await PreviewImageAsync(admin, 2, await PromptAsync(admin, 2)), (await PictureAsync(shop, 2)).Bytes);
        Assert.Equal(0, (await PictureAsync(shop, 3)).Id);

        // With three categories the valid indexes are 0 to 2, so index 3 is out of range.
        var outside = await PostJsonAsync(admin, "GenerateImageForCategoryByIndex", new() { ["index"] = "3" });
        Assert.False(outside.GetProperty("success").GetBoolean());
        Assert.Equal("Neplatný index", outside.GetProperty("error").GetString());
    }

    [Fact]
    public async Task The_category_count_answers_the_number_of_categories_up_to_five()
    {
        await using var shop = new Shop();
        var admin = await ConfigureAsync(shop);
        // The lambda fetches the count afresh on each call, so the second call sees the added
        // categories.
        var count = async () => JsonDocument.Parse(await admin.GetPageAsync("/Admin/AIImageGenerator/GetAllCategoryCount")).RootElement.GetProperty("count").GetInt32();
        Assert.Equal(3, await count());
        await AddCategoriesAsync(shop);
        // There are now seven categories, but the answer stops at five.
        Assert.Equal(5, await count());
    }

    [Fact]
    public async Task The_configuration_page_saves_model_size_and_prompt_and_dall_e_3_always_draws_1024()
    {
        await using var shop = new Shop();
        var admin = await ConfigureAsync(shop, size: "512x512");
        var page = await admin.GetPageAsync("/Admin/AIImageGenerator/Configure");
        Assert.Contains("<option selected=\"selected\" value=\"dall-e-2\">", page);
        Assert.Contains("<option selected=\"selected\" value=\"512x512\">", page);
        Assert.Contains("Obrázek {Category}: {Description} ({Keywords})</textarea>", page);
        // The width is read from the PNG header, and it matches the 512x512 size saved above.
        Assert.Equal(512, Width(await PreviewImageAsync(admin, 1, "Outdoor")));

        await ConfigureAsync(shop, model: "dall-e-3", size: "256x256");
        // The other model with a 256x256 size still gives 1024 pixels, so the model's own size
        // overrides the size setting.
        Assert.Equal(1024, Width(await PreviewImageAsync(admin, 1, "Outdoor")));
    }

    [Fact]
    public async Task The_menu_entry_opens_the_configuration_page()
    {
        await using var shop = new Shop();
        var admin = await shop.SignInAsync(Shop.AdminEmail, Shop.AdminPassword);
        var menu = await admin.GetPageAsync("/Admin");
        Assert.Matches("<span class=\"fas fa-paint-brush\">AI generátor obrázků</span>\\s*<ul>\\s*<li[^>]*>\\s*<a href=\"/Admin/AIImageGenerator/Configure\"", menu);
        Assert.Contains("<h1>AI generátor obrázků</h1>", await admin.GetPageAsync("/Admin/AIImageGenerator/Configure"));
    }

    [Fact]
    public async Task A_key_the_api_refuses_fails_each_generation_in_its_own_way()
    {
        await using var shop = new Shop();
        var admin = await ConfigureAsync(shop, apiKey: "wrong-key");
        // The bulk action still answers success true. It lists the ids of the categories it failed
        // to draw, here all three it tried.
        var all = await PostJsonAsync(admin, "GenerateImagesForAllCategories", new());
        Assert.True(all.GetProperty("success").GetBoolean());
        Assert.Equal(new[] { 1, 2, 3 }, all.GetProperty("errors").EnumerateArray().Select(e => e.GetInt32()));
        // The indexed action reports the failure itself, with the API's 401 inside the error text.
        var one = await PostJsonAsync(admin, "GenerateImageForCategoryByIndex", new() { ["index"] = "0" });
        Assert.False(one.GetProperty("success").GetBoolean());
        Assert.Contains("401", one.GetProperty("error").GetString());
        // The preview answers a failed drawing with status 500 instead of JSON.
        Assert.Equal(HttpStatusCode.InternalServerError, (await admin.GetAsync("/Admin/AIImageGenerator/GenerateCategoryImageUsingOpenAI?categoryId=1&prompt=Outdoor")).StatusCode);
        // None of the failed generations stored a picture.
        Assert.Equal(0, (await PictureAsync(shop, 1)).Id);
    }
}
