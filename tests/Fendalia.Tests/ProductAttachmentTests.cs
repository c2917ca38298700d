/*
 * Integration tests drive a shop over HTTP, as a signed-in admin and as a guest, to check that
 * product attachments are uploaded, listed, edited, deleted and downloaded. They also reach into
 * the shop's services by reflection to see where the bytes were stored. Every admin post carries
 * an antiforgery token read from the product edit page, so each helper call fetches that page
 * first. UploadAndDownloadAsync is the shared upload and download path, and StoredBytesAsync tells
 * database storage from storage elsewhere. Each test builds its own Shop, and the configuration
 * pairs it passes choose the storage.
 */
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using Microsoft.Extensions.DependencyInjection;
using Nop.Data;

namespace Fendalia.Tests;

/// <summary>
/// Tests whose shops change process-wide state (the storage a part picks at start, the hub's
/// handlers) run alone.
/// </summary>
[CollectionDefinition("Process-wide state", DisableParallelization = true)]
public class ProcessWideState
{
}

/// <summary>
/// 038: documents attached to products in the admin, listed and downloaded on the product page,
/// kept in the database, in Azure Blob storage (azurite, started by .ci/run) or in the external
/// file storage (stubs/FileStorage).
/// </summary>
[Collection("Process-wide state")]
public class ProductAttachmentTests
{
    /// <summary>
    /// Sends the file under the form field "files" with a freshly read token and returns the
    /// endpoint's JSON reply, whose "success" and "message" the callers check.
    /// </summary>
    private static async Task<JsonElement> UploadAsync(Browser admin, int productId, string fileName, string content)
    {
        var form = new MultipartFormDataContent
        {
            { new ByteArrayContent(Encoding.UTF8.GetBytes(content)), "files", fileName },
            { new StringContent(await TokenAsync(admin, productId)), "__RequestVerificationToken" }
        };
        return await admin.PostAsync($"/Admin/ProductAttachment/ProductAttachmentAdd?productId={productId}", form);
    }

    /// <summary>
    /// Asks the grid endpoint for page 1 with up to 100 rows, which covers every attachment these
    /// tests create, and returns the "data" array.
    /// </summary>
    private static async Task<List<JsonElement>> ListAsync(Browser admin, int productId) =>
        (await admin.PostAsync("/Admin/ProductAttachment/ProductAttachmentList", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["ProductId"] = productId.ToString(), ["Page"] = "1", ["PageSize"] = "100", ["__RequestVerificationToken"] = await TokenAsync(admin, productId)
        }))).GetProperty("data").EnumerateArray().ToList();

    /// <summary>
    /// The token as the panel's script takes it: the one the panel writes into its script.
    /// </summary>
    private static async Task<string> TokenAsync(Browser admin, int productId) =>
        Regex.Match(await admin.GetPageAsync($"/Admin/Product/Edit/{productId}"), "class=\"card product-attachments\"[\\s\\S]*?var token = '([^']+)'").Groups[1].Value;

    /// <summary>
    /// Uploads a manual to the backpack and downloads it from the product page; returns its id.
    /// </summary>
    private static async Task<int> UploadAndDownloadAsync(Shop shop, Browser admin)
    {
        // The product edit page carries 010's Heureka category picker, read from its stand-in.
        await OutsideServers.EnsureStartedAsync();
        // Product 1 is the one shown at /horsky-batoh-30-l. The Single check below needs it to
        // have no attachments yet, so callers pass a fresh shop.
        var uploaded = await UploadAsync(admin, 1, "navod.pdf", "%PDF manual of the backpack");
        Assert.True(uploaded.GetProperty("success").GetBoolean());
        var attachment = Assert.Single(await ListAsync(admin, 1));
        var id = attachment.GetProperty("id").GetInt32();
        // The listed name drops the extension, but the download below still returns "navod.pdf" as
        // its file name.
        Assert.Equal("navod", attachment.GetProperty("fileName").GetString());

        var guest = shop.Browse();
        // The product page must show a guest the link before the file is fetched.
        Assert.Contains($"/Attachment/Download?attachmentId={id}", await guest.GetPageAsync("/horsky-batoh-30-l"));
        var download = await guest.GetAsync($"/Attachment/Download?attachmentId={id}");
        Assert.Equal("application/pdf", download.Content.Headers.ContentType!.MediaType);
        // FileNameStar is filled when the header uses the encoded filename* form. Otherwise the
        // plain filename is compared.
        Assert.Equal("navod.pdf", download.Content.Headers.ContentDisposition!.FileNameStar ?? download.Content.Headers.ContentDisposition.FileName);
        Assert.Equal("%PDF manual of the backpack", await download.Content.ReadAsStringAsync());
        return id;
    }

    /// <summary>
    /// Returns the attachment row's BinaryData, which is null when the bytes are kept outside the
    /// database.
    /// </summary>
    private static async Task<byte[]?> StoredBytesAsync(Shop shop, int id)
    {
        byte[]? bytes = null;
        await shop.WithServicesAsync(services =>
        {
            // The entity type is looked up by its full name in every loaded assembly. First throws
            // if no assembly defines it.
            var type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType("Fendalia.Plugin.Widgets.ProductAttachments.Core.Domain.ProductAttachmentEntity")).First(t => t != null)!;
            // Closes IRepository<> over that type and resolves it from the shop's container.
            var repository = services.GetRequiredService(typeof(IRepository<>).MakeGenericType(type));
            // The cast to IQueryable<object> holds because the interface is covariant and the
            // entity is a reference type.
            var table = (IQueryable<object>)repository.GetType().GetProperty("Table")!.GetValue(repository)!;
            // Rows are loaded before filtering, and the Id is read through BaseEntity. Single
            // throws unless exactly one row has the id.
            var row = table.AsEnumerable().Single(r => ((global::Nop.Core.BaseEntity)r).Id == id);
            bytes = (byte[]?)type.GetProperty("BinaryData")!.GetValue(row);
            return Task.CompletedTask;
        });
        return bytes;
    }

    [Fact]
    public async Task Attachments_are_added_edited_deleted_in_the_admin_and_downloaded_from_the_product_page()
    {
        await OutsideServers.EnsureStartedAsync();
        await using var shop = new Shop();
        var admin = await shop.SignInAsync(Shop.AdminEmail, Shop.AdminPassword);
        // The edit page must hold the panel, shown by its links to the admin attachment endpoints.
        Assert.Contains("/Admin/ProductAttachment/", await admin.GetPageAsync("/Admin/Product/Edit/1"));
        var id = await UploadAndDownloadAsync(shop, admin);
        // With no storage configured, the bytes stay in the database row.
        Assert.NotNull(await StoredBytesAsync(shop, id));

        // The refusal is checked only through the reply's success flag and message.
        var refused = await UploadAsync(admin, 1, "virus.exe", "MZ");
        Assert.False(refused.GetProperty("success").GetBoolean());
        Assert.Equal("File type .exe is not allowed.", refused.GetProperty("message").GetString());

        // One token serves both the edit and the delete post.
        var token = await TokenAsync(admin, 1);
        var edited = await admin.PostAsync("/Admin/ProductAttachment/EditAttachment", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["id"] = id.ToString(), ["fileName"] = "navod-k-batohu", ["description"] = "Návod", ["displayOrder"] = "3", ["__RequestVerificationToken"] = token
        }));
        // Edit and delete report through "result", while upload reports through "success".
        Assert.True(edited.GetProperty("result").GetBoolean());
        var attachment = Assert.Single(await ListAsync(admin, 1));
        Assert.Equal("navod-k-batohu", attachment.GetProperty("fileName").GetString());
        Assert.Equal(3, attachment.GetProperty("displayOrder").GetInt32());

        var deleted = await admin.PostAsync("/Admin/ProductAttachment/DeleteAttachment", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["id"] = id.ToString(), ["__RequestVerificationToken"] = token
        }));
        Assert.True(deleted.GetProperty("result").GetBoolean());
        Assert.Empty(await ListAsync(admin, 1));
    }

    [Theory]
    [InlineData("false")]
    [InlineData("true")]
    public async Task The_hub_handler_adds_a_file_to_the_product_and_replaces_it_when_its_bytes_change(string azureBlobStorage)
    {
        // Runs once with Azure Blob storage off and once with it on.
        await using var shop = new Shop(("AzureBlobConfig:Enabled", azureBlobStorage));
        // The same FileId goes with every dispatch, so each one describes the same file.
        var fileId = Guid.NewGuid();
        async Task DispatchAsync(string content) => await shop.WithServicesAsync(async services =>
        {
            // The registry is found by name. Its static DispatchAsync gets the handler key,
            // product 1, the JSON payload and the shop's services.
            var hub = AppDomain.CurrentDomain.GetAssemblies()
                .Select(a => a.GetType("Fendalia.Nop.Utils.SynchronizationHandlerRegistry.HubSynchronizationRegistry")).First(t => t != null)!;
            // System.Text.Json writes ByteArray as a base64 string.
            var data = JsonSerializer.Serialize(new { FileId = fileId, FileName = "katalog", FileExtension = ".pdf", Description = "Katalog", ByteArray = Encoding.UTF8.GetBytes(content) });
            await (Task)hub.GetMethod("DispatchAsync")!.Invoke(null, ["ProductAttachments", 1, data, services])!;
        });
        // Distinct lets the page link one attachment more than once. Single still requires exactly
        // one attachment on the page.
        async Task<string> IdAsync() => Assert.Single(Regex.Matches(await shop.Browse().GetPageAsync("/horsky-batoh-30-l"), "/Attachment/Download\\?attachmentId=(\\d+)").Select(m => m.Groups[1].Value).Distinct());
        async Task<string> DownloadAsync() => await shop.Browse().GetPageAsync($"/Attachment/Download?attachmentId={await IdAsync()}");

        await DispatchAsync("%PDF catalogue 2026");
        Assert.Equal("%PDF catalogue 2026", await DownloadAsync());
        // Sent again unchanged, the file is kept as it is.
        var id = await IdAsync();
        await DispatchAsync("%PDF catalogue 2026");
        // Unchanged bytes keep the same attachment id.
        Assert.Equal(id, await IdAsync());
        await DispatchAsync("%PDF catalogue 2027");
        // Changed bytes replace the content. IdAsync's Single inside DownloadAsync also proves no
        // second attachment was added.
        Assert.Equal("%PDF catalogue 2027", await DownloadAsync());
    }

    [Fact]
    public async Task With_Azure_Blob_storage_on_the_bytes_are_kept_in_the_blob_store()
    {
        await using var shop = new Shop(("AzureBlobConfig:Enabled", "true"));
        var admin = await shop.SignInAsync(Shop.AdminEmail, Shop.AdminPassword);
        var id = await UploadAndDownloadAsync(shop, admin);
        // BinaryData is null even though the download succeeded, so the bytes came from the blob
        // store.
        Assert.Null(await StoredBytesAsync(shop, id));
    }

    [Fact]
    public async Task With_Azure_Blob_storage_two_files_of_one_name_keep_their_own_bytes_and_deleting_one_keeps_the_other()
    {
        await OutsideServers.EnsureStartedAsync();
        await using var shop = new Shop(("AzureBlobConfig:Enabled", "true"));
        var admin = await shop.SignInAsync(Shop.AdminEmail, Shop.AdminPassword);
        // A name already in use is skipped, so the first file is renamed before the second comes.
        await UploadAsync(admin, 1, "navod.pdf", "%PDF first manual");
        // Renaming the first file frees the name "navod" for the second upload.
        await admin.PostAsync("/Admin/ProductAttachment/EditAttachment", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["id"] = Assert.Single(await ListAsync(admin, 1)).GetProperty("id").GetInt32().ToString(), ["fileName"] = "navod-stary",
            ["description"] = "", ["displayOrder"] = "1", ["__RequestVerificationToken"] = await TokenAsync(admin, 1)
        }));
        await UploadAsync(admin, 1, "navod.pdf", "%PDF second manual");
        // Ids are sorted so the lower one is taken as the first upload.
        var ids = (await ListAsync(admin, 1)).Select(a => a.GetProperty("id").GetInt32()).Order().ToList();
        var guest = shop.Browse();
        Assert.Equal("%PDF first manual", await guest.GetPageAsync($"/Attachment/Download?attachmentId={ids[0]}"));
        Assert.Equal("%PDF second manual", await guest.GetPageAsync($"/Attachment/Download?attachmentId={ids[1]}"));

        var deleted = await admin.PostAsync("/Admin/ProductAttachment/DeleteAttachment", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["id"] = ids[0].ToString(), ["__RequestVerificationToken"] = await TokenAsync(admin, 1)
        }));
        Assert.True(deleted.GetProperty("result").GetBoolean());
        // After the first file is deleted, the second file, uploaded under the same name, still
        // returns its own bytes.
        Assert.Equal("%PDF second manual", await guest.GetPageAsync($"/Attachment/Download?attachmentId={ids[1]}"));
    }

    [Fact]
    public async Task With_the_external_file_storage_on_the_bytes_are_kept_in_its_folder()
    {
        // A new folder for each run lets the Single check below see only this test's file.
        var folder = Path.Combine(Path.GetTempPath(), "fendalia-filestorage-" + Guid.NewGuid().ToString("N"));
        await using var shop = new Shop(("FileStorage:Folder", folder));
        var admin = await shop.SignInAsync(Shop.AdminEmail, Shop.AdminPassword);
        var id = await UploadAndDownloadAsync(shop, admin);
        // Null BinaryData shows the bytes were not kept in the database.
        Assert.Null(await StoredBytesAsync(shop, id));
        // Subfolders are searched too, so the one stored file is found wherever it sits under the
        // folder.
        Assert.Equal("%PDF manual of the backpack", File.ReadAllText(Assert.Single(Directory.GetFiles(folder, "*", SearchOption.AllDirectories))));
    }
}
