/*
 * Exercises the data synchronization part's inbound ERP API, its admin screens and the prices it
 * makes the shop compute. Erp gives every test a Basic-auth client and can switch on a sync
 * setting. It reads and inserts the part's own entities by reflection over the loaded part
 * assembly, and it reads host tables. Each test seeds the extender rows that the other syncs would
 * have left, mapping ERP ids to host ids. It then posts an envelope, which the part only accepts
 * and processes in the background, and polls with EventuallyAsync until the last expected rows
 * appear before asserting.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Configuration;
using Nop.Core.Domain.Seo;
using Nop.Core.Domain.Stores;
using Nop.Data;

namespace Fendalia.Tests;

/// <summary>
/// The ERP's side of 035's inbound API (Basic auth with the credentials its filter holds) and the
/// rows the part keeps, read back from the program.
/// </summary>
internal static class Erp
{
    /// <summary>
    /// Name of the part's assembly, and also the namespace prefix under which EntityType finds
    /// entity types.
    /// </summary>
    public const string Part = "Fendalia.Plugin.Widgets.DataSynchronization";

    /// <summary>
    /// The credentials string ("user:password") is UTF-8 encoded and Base64 encoded into the Basic
    /// header. Tests pass a different password to get 401.
    /// </summary>
    public static HttpClient Client(Shop shop, string credentials = "<username>:<password>")
    {
        var client = shop.CreateClient();
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(credentials)));
        return client;
    }

    /// <summary>
    /// A 200 only means the envelope was accepted; the rows are written later in the background, so
    /// callers poll afterwards.
    /// </summary>
    public static async Task<HttpResponseMessage> PostAsync(Shop shop, string path, object body)
    {
        var response = await Client(shop).PostAsJsonAsync(path, body);
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return response;
    }

    /// <summary>
    /// Turns on one of the part's sync switches (DataSynchronizationSettings.{flag}), as the
    /// administrator does among the shop's settings.
    /// </summary>
    public static Task EnableAsync(Shop shop, string flag) => shop.WithServicesAsync(async services =>
    {
        // Single throws unless exactly one setting of that name exists; the value is stored as the
        // string "True".
        var settings = services.GetRequiredService<IRepository<Setting>>();
        var setting = settings.Table.Single(s => s.Name == "DataSynchronizationSettings." + flag);
        setting.Value = "True";
        await settings.UpdateAsync(setting);
    });

    /// <summary>
    /// Single throws if the part's assembly is not loaded. The name is relative to Part, e.g.
    /// "SynchronizationProducts.Core.Domain.ProductExtender" becomes Part + "." + that.
    /// </summary>
    private static Type EntityType(string name) =>
        AppDomain.CurrentDomain.GetAssemblies().Single(a => a.GetName().Name == Part).GetType($"{Part}.{name}")!;

    /// <summary>
    /// The rows of one of the part's entities (e.g. "SynchronizationProducts.Core.Domain.ProductExtender").
    /// </summary>
    public static async Task<List<dynamic>> RowsAsync(Shop shop, string entity)
    {
        // Rows are typed dynamic because the entity type is only known at run time; tests read
        // their properties by name.
        var rows = new List<dynamic>();
        await shop.WithServicesAsync(services =>
        {
            // Closes IRepository<> over the runtime entity type, since the type cannot be written
            // as a generic argument here.
            var repository = services.GetRequiredService(typeof(IRepository<>).MakeGenericType(EntityType(entity)));
            // Table is read by reflection. The cast to IQueryable<object> relies on the covariance
            // of IQueryable<T> for reference types. The rows are copied while the service scope is
            // still open.
            rows.AddRange(((IQueryable<object>)repository.GetType().GetProperty("Table")!.GetValue(repository)!).AsEnumerable());
            return Task.CompletedTask;
        });
        return rows;
    }

    /// <summary>
    /// Creates the entity with its parameterless constructor, sets each named property, and inserts
    /// it through the repository for that type. dynamic lets the generic InsertAsync bind to the
    /// runtime type.
    /// </summary>
    public static Task InsertAsync(Shop shop, string entity, Dictionary<string, object> values) => shop.WithServicesAsync(async services =>
    {
        var type = EntityType(entity);
        var row = Activator.CreateInstance(type)!;
        foreach (var (name, value) in values)
            type.GetProperty(name)!.SetValue(row, value);
        dynamic repository = services.GetRequiredService(typeof(IRepository<>).MakeGenericType(type));
        await repository.InsertAsync((dynamic)row, true);
    });

    /// <summary>
    /// Copies a whole host table inside one service scope, so later reads see fresh data each call.
    /// </summary>
    public static async Task<List<T>> HostRowsAsync<T>(Shop shop) where T : global::Nop.Core.BaseEntity
    {
        var rows = new List<T>();
        await shop.WithServicesAsync(services =>
        {
            rows.AddRange(services.GetRequiredService<IRepository<T>>().Table);
            return Task.CompletedTask;
        });
        return rows;
    }

    /// <summary>
    /// The part answers at once and works in the background: reads until the condition holds.
    /// </summary>
    public static async Task<T> EventuallyAsync<T>(Func<Task<T>> read, Func<T, bool> done)
    {
        // Reads at most 101 times, 200 ms apart (about 20 s in all). If the condition never holds,
        // the last value is still returned, and the caller's own asserts then fail on it.
        for (var attempt = 0; ; attempt++)
        {
            var value = await read();
            if (done(value) || attempt == 100)
                return value;
            await Task.Delay(200);
        }
    }
}

/// <summary>
/// 035: products pushed by the ERP (api/SynchroProductJob/syncProducts).
/// </summary>
public class ErpProductSyncTests
{
    /// <summary>
    /// ERP ids of the four products; BagM and BagL are the two sizes sent with the same pair code.
    /// </summary>
    private static readonly string Tent = "7d1c5c0e-3f55-4b51-9b7b-0c6d2a1e0a01", Mat = "7d1c5c0e-3f55-4b51-9b7b-0c6d2a1e0a02",
        BagM = "7d1c5c0e-3f55-4b51-9b7b-0c6d2a1e0a03", BagL = "7d1c5c0e-3f55-4b51-9b7b-0c6d2a1e0a04";

    /// <summary>
    /// Every product is sent with stock 5; a non-null PairCode groups products into one grouped
    /// product.
    /// </summary>
    private static object Product(string id, string name, string partNumber, decimal price, string? pairCode = null) =>
        new { ExternalERPID = id, Name = name, PartNumber = partNumber, Price = price, StockQuantity = 5, PairCode = pairCode };

    /// <summary>
    /// A shop whose product sync is on, with the ERP's category "cat-stany" (the first category)
    /// and store "S1" (the first store) known, as the category and store syncs leave them.
    /// </summary>
    private static async Task<Shop> ShopAsync()
    {
        // The product switch must be on, or the accepted envelopes store nothing (see the
        // switch-off test). The caller owns the returned Shop and disposes it.
        var shop = new Shop();
        await Erp.EnableAsync(shop, "SynchronizationProductsEnabled");
        // Maps ERP category "cat-stany" to host category 1 and ERP store "S1" to host store 1.
        await Erp.InsertAsync(shop, "SynchronizationCategories.Core.Domain.CategoryExtender",
            new() { ["ExternalERPID"] = "cat-stany", ["NOPCCategoryID"] = 1, ["CategoryCode"] = "STANY" });
        await Erp.InsertAsync(shop, "SynchronizationStores.Core.Domain.StoreExtender",
            new() { ["ExternalID"] = "S1", ["ExternalName"] = "E-shop", ["NOPCStoreID"] = 1 });
        return shop;
    }

    private static Task<List<dynamic>> ExtendersAsync(Shop shop) => Erp.RowsAsync(shop, "SynchronizationProducts.Core.Domain.ProductExtender");

    /// <summary>
    /// Sends the tent and the mat, and the sleeping bag in two sizes as one grouped product; waits
    /// for the store step, the last before the deletes.
    /// </summary>
    private static async Task<List<dynamic>> FirstSyncAsync(Shop shop)
    {
        // The tent gets three units: "ks" with no amount, "bal" with 4, and "kg" with 1. The first
        // test finds only "ks" and "bal" as values, with amounts 1 and 4. Only the tent has a
        // category; the tent and the mat have store S1.
        await Erp.PostAsync(shop, "/api/SynchroProductJob/syncProducts", new
        {
            Products = new[]
            {
                Product(Tent, "Stan Vega 2", "STAN-2", 4990), Product(Mat, "Karimatka", "KAR-1", 590),
                Product(BagM, "Spacak Nord", "SPN-M", 2100, "SPN"), Product(BagL, "Spacak Nord L", "SPN-L", 2300, "SPN")
            },
            Units = new[]
            {
                new { ProductId = Tent, UnitName = "ks", AmountPerBasicUnit = (decimal?)null },
                new { ProductId = Tent, UnitName = "bal", AmountPerBasicUnit = (decimal?)4 },
                new { ProductId = Tent, UnitName = "kg", AmountPerBasicUnit = (decimal?)1 }
            },
            Categories = new[] { new { ProductId = Tent, CategoryId = "cat-stany" } },
            Stores = new[] { new { ProductId = Tent, StoreId = "S1" }, new { ProductId = Mat, StoreId = "S1" } }
        });
        // Two product store mappings (tent and mat) mean the store step has finished.
        await Erp.EventuallyAsync(() => Erp.HostRowsAsync<StoreMapping>(shop), rows => rows.Count(m => m.EntityName == "Product") == 2);
        return await ExtendersAsync(shop);
    }

    [Fact]
    public async Task Products_are_inserted_with_their_extender_slug_category_units_and_store()
    {
        await using var shop = await ShopAsync();
        var extenders = await FirstSyncAsync(shop);

        var products = await Erp.HostRowsAsync<Product>(shop);
        // Maps an ERP id to the host product id through the extender rows; Single throws on a
        // missing or duplicated ERP id.
        int ProductId(string erpId) => extenders.Single(e => e.ExternalID == erpId).NOPCProductID;
        var tent = products.Single(p => p.Id == ProductId(Tent));
        // Name, PartNumber (stored as ManufacturerPartNumber) and Price are checked together as
        // one tuple.
        Assert.Equal(("Stan Vega 2", "STAN-2", 4990m), (tent.Name, tent.ManufacturerPartNumber, tent.Price));
        // The slug "/stan-vega-2" is made from the product name.
        Assert.Contains("Stan Vega 2", await shop.Browse().GetPageAsync("/stan-vega-2"));
        Assert.Contains(await Erp.HostRowsAsync<ProductCategory>(shop), pc => pc.ProductId == tent.Id && pc.CategoryId == 1);
        // Order sorts the ids ascending, so this expects the tent's id below the mat's, as they
        // were sent in that order.
        Assert.Equal(new[] { tent.Id, ProductId(Mat) }, (await Erp.HostRowsAsync<StoreMapping>(shop))
            .Where(m => m.EntityName == "Product" && m.StoreId == 1).Select(m => m.EntityId).Order());

        // The unit attribute is the one named "Jednotka". Its values are read in id order, i.e.
        // the order they were inserted.
        var unit = (await Erp.HostRowsAsync<ProductAttribute>(shop)).Single(a => a.Name == "Jednotka");
        var mapping = (await Erp.HostRowsAsync<ProductAttributeMapping>(shop)).Single(m => m.ProductId == tent.Id && m.ProductAttributeId == unit.Id);
        var values = (await Erp.HostRowsAsync<ProductAttributeValue>(shop)).Where(v => v.ProductAttributeMappingId == mapping.Id).OrderBy(v => v.Id).ToList();
        Assert.Equal(new[] { "ks", "bal" }, values.Select(v => v.Name));
        Assert.True(values[0].IsPreSelected);
        var amounts = await Erp.RowsAsync(shop, "SynchronizationProducts.Core.Domain.ProductAttributeValueUnitBaseAmount");
        // Each value's base amount is looked up by value id: "ks" was sent with no amount and has
        // 1, "bal" has 4.
        Assert.Equal(new[] { 1m, 4m }, values.Select(v => (decimal)amounts.Single(a => a.ProductAttributeValueID == v.Id).AmountPerBasicUnit));

        // Only one grouped product exists. It is BagM's own product under the pair's first name,
        // and BagL becomes its only child through ParentGroupedProductId.
        var parent = products.Single(p => p.ProductType == ProductType.GroupedProduct);
        Assert.Equal(("Spacak Nord", ProductId(BagM)), (parent.Name, parent.Id));
        Assert.Equal(new[] { ProductId(BagL) }, products.Where(p => p.ParentGroupedProductId == parent.Id).Select(p => p.Id));
    }

    /// <summary>
    /// The product fields themselves are written by the given T-SQL on its own SqlConnection, which
    /// needs SQL Server (see the README); the rest of the update runs.
    /// </summary>
    [Fact]
    public async Task A_later_sync_updates_category_units_and_stores_and_deletes_the_products_it_no_longer_holds()
    {
        // Also maps "cat-batohy" to host category 2 so the second sync can move the tent there.
        await using var shop = await ShopAsync();
        await Erp.InsertAsync(shop, "SynchronizationCategories.Core.Domain.CategoryExtender",
            new() { ["ExternalERPID"] = "cat-batohy", ["NOPCCategoryID"] = 2, ["CategoryCode"] = "BATOHY" });
        var first = await FirstSyncAsync(shop);
        // First rather than Single, because only the id is needed.
        int ProductId(string erpId) => first.First(e => e.ExternalID == erpId).NOPCProductID;

        // The second envelope holds only the tent, with one unit ("ks" at 2), category cat-batohy
        // and no stores. The other three products must be deleted, the tent must move to category
        // 2, its unit amounts must shrink to one row, and its store mapping must be dropped.
        await Erp.PostAsync(shop, "/api/SynchroProductJob/syncProducts", new
        {
            Products = new[] { Product(Tent, "Stan Vega 2", "STAN-2", 5190) },
            Units = new[] { new { ProductId = Tent, UnitName = "ks", AmountPerBasicUnit = (decimal?)2 } },
            Categories = new[] { new { ProductId = Tent, CategoryId = "cat-batohy" } }
        });

        // The deletes come last.
        var gone = new[] { ProductId(Mat), ProductId(BagM), ProductId(BagL) };
        // Products are soft-deleted (Deleted flag), and the deletes are the last step, so this
        // also waits for everything before them.
        await Erp.EventuallyAsync(() => Erp.HostRowsAsync<Product>(shop), rows => rows.Count(p => gone.Contains(p.Id) && p.Deleted) == 3);
        // The extenders of deleted products are removed, leaving only the tent's.
        Assert.Equal(Tent, (string)Assert.Single(await ExtendersAsync(shop)).ExternalID);
        // The deleted products' URL records are gone too.
        Assert.DoesNotContain(await Erp.HostRowsAsync<UrlRecord>(shop), u => u.EntityName == "Product" && gone.Contains(u.EntityId));
        var guest = shop.Browse();
        // Loads the remaining products' pages; their content is not asserted.
        foreach (var page in new[] { "/stan-vega-2", "/trekove-hole", "/celovka-usb-c" })
            await guest.GetPageAsync(page);

        Assert.Equal(2, (await Erp.HostRowsAsync<ProductCategory>(shop)).Single(pc => pc.ProductId == ProductId(Tent)).CategoryId);
        // The tent's only unit now has amount 2, as the second envelope sent.
        Assert.Equal(2m, (decimal)Assert.Single(await Erp.RowsAsync(shop, "SynchronizationProducts.Core.Domain.ProductAttributeValueUnitBaseAmount")).AmountPerBasicUnit);
        // No product has any store mapping, because the envelope carried no Stores.
        Assert.DoesNotContain(await Erp.HostRowsAsync<StoreMapping>(shop), m => m.EntityName == "Product");

        // A deleted product sent again comes back as a new product with its extender and address.
        await Erp.PostAsync(shop, "/api/SynchroProductJob/syncProducts", new { Products = new[] { Product(Tent, "Stan Vega 2", "STAN-2", 5190), Product(Mat, "Karimatka", "KAR-1", 590) } });
        // The mat, deleted above, is resent; its extender appearing again marks the end of
        // processing.
        var mat = await Erp.EventuallyAsync(() => ExtendersAsync(shop), rows => rows.Any(e => e.ExternalID == Mat));
        var matId = (int)mat.Single(e => e.ExternalID == Mat).NOPCProductID;
        // The resent mat is a new host product, with an id different from the one it had before.
        Assert.NotEqual(ProductId(Mat), matId);
        // Its slug "/karimatka" leads to the new product id.
        Assert.Contains($"/addproducttocart/details/{matId}/", await guest.GetPageAsync("/karimatka"));
    }

    [Fact]
    public async Task A_product_whose_name_was_emptied_in_the_shop_keeps_its_address()
    {
        // Starts the outside servers before this test runs.
        await OutsideServers.EnsureStartedAsync();
        await using var shop = await ShopAsync();
        await Erp.InsertAsync(shop, "SynchronizationCategories.Core.Domain.CategoryExtender",
            new() { ["ExternalERPID"] = "cat-batohy", ["NOPCCategoryID"] = 2, ["CategoryCode"] = "BATOHY" });
        // The tent's host id is read once and must survive the edit and resync below.
        var tentId = (int)(await FirstSyncAsync(shop)).First(e => e.ExternalID == Tent).NOPCProductID;
        var admin = await shop.SignInAsync(Shop.AdminEmail, Shop.AdminPassword);
        // The admin saves the tent with an empty name.
        await admin.PostFormAsync($"/Admin/Product/Edit/{tentId}", new() { ["Id"] = tentId.ToString(), ["Name"] = "", ["Price"] = "4990", ["Published"] = "true" }, "/Admin/Product/Edit");

        // Resends the tent with its name and the cat-batohy category; the category moving to 2 is
        // polled as the sign that this sync has run.
        await Erp.PostAsync(shop, "/api/SynchroProductJob/syncProducts", new
        {
            Products = new[] { Product(Tent, "Stan Vega 2", "STAN-2", 4990) },
            Categories = new[] { new { ProductId = Tent, CategoryId = "cat-batohy" } }
        });
        await Erp.EventuallyAsync(() => Erp.HostRowsAsync<ProductCategory>(shop), rows => rows.Any(pc => pc.ProductId == tentId && pc.CategoryId == 2));
        // "/stan-vega-2" still resolves to the same product id after the resync.
        Assert.Contains($"/addproducttocart/details/{tentId}/", await shop.Browse().GetPageAsync("/stan-vega-2"));
    }
}

/// <summary>
/// 035: files pushed by the ERP (api/SynchroFileJob/syncFiles) and its multipart upload.
/// </summary>
public class ErpFileSyncTests
{
    /// <summary>
    /// ERP ids of the backpack product and the lamps category that the files attach to.
    /// </summary>
    private const string Backpack = "5b0f7a55-0d4e-4d7e-8d0a-2c61a0b1c001", Lamps = "5b0f7a55-0d4e-4d7e-8d0a-2c61a0b1c003";
    /// <summary>
    /// Picture bytes that are sent in and compared byte for byte with what is stored.
    /// </summary>
    private static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg==");

    /// <summary>
    /// Each call makes a new FileId. Resending the same objects from files therefore repeats their
    /// FileIds, while names and bytes stay equal.
    /// </summary>
    private static object File(string entityId, string entityType, string fileType, string name, string extension, byte[] bytes) => new
    {
        FileId = Guid.NewGuid(), FileName = name, FileExtension = extension, Description = "", EntityID = entityId,
        EntityType = entityType, FileType = fileType, ByteArray = bytes
    };

    /// <summary>
    /// Sends a product picture, a category picture and a product attachment, then sends the picture
    /// and attachment again. Neither of those two may be stored twice.
    /// </summary>
    [Fact]
    public async Task Category_and_product_pictures_and_product_attachments_are_stored()
    {
        await using var shop = new Shop();
        // The backpack's ERP id maps to host product 1, and the lamps' ERP id to host category 3.
        await Erp.InsertAsync(shop, "SynchronizationProducts.Core.Domain.ProductExtender", new() { ["ExternalID"] = Backpack, ["NOPCProductID"] = 1 });
        await Erp.InsertAsync(shop, "SynchronizationCategories.Core.Domain.CategoryExtender",
            new() { ["ExternalERPID"] = Lamps, ["NOPCCategoryID"] = 3, ["CategoryCode"] = "SVITILNY" });
        var pdf = Encoding.UTF8.GetBytes("%PDF manual of the backpack");
        var files = new[]
        {
            File(Backpack, "Product", "Image", "batoh-zezadu", "png", Png), File(Lamps, "Category", "Image", "svitilny", "png", Png),
            File(Backpack, "Product", "Attachment", "navod.pdf", ".pdf", pdf)
        };
        // The extension is sent as "png" for the pictures and as ".pdf" for the attachment.
        await Erp.PostAsync(shop, "/api/SynchroFileJob/syncFiles", new { Files = files });

        // The files are handled in their order, the attachment last.
        var guest = shop.Browse();
        // Polls the backpack page until the attachment name shows, since the attachment is the
        // last file handled.
        var page = await Erp.EventuallyAsync(() => guest.GetPageAsync("/horsky-batoh-30-l"), p => p.Contains("navod.pdf"));
        var pictures = await Erp.HostRowsAsync<global::Nop.Core.Domain.Media.Picture>(shop);
        var binaries = await Erp.HostRowsAsync<global::Nop.Core.Domain.Media.PictureBinary>(shop);
        var category = (await Erp.HostRowsAsync<Category>(shop)).Single(c => c.Id == 3);
        // The category picture is the one set as the category's PictureId, with the same bytes and
        // the image/png MIME type.
        Assert.Equal(Png, binaries.Single(b => b.PictureId == category.PictureId).BinaryData);
        Assert.Equal("image/png", pictures.Single(p => p.Id == category.PictureId).MimeType);
        // The product picture is found by the file name sent, used as its SEO filename, and is
        // linked to product 1.
        var added = pictures.Single(p => p.SeoFilename == "batoh-zezadu");
        Assert.Equal("image/png", added.MimeType);
        Assert.Contains(await Erp.HostRowsAsync<ProductPicture>(shop), pp => pp.ProductId == 1 && pp.PictureId == added.Id);

        // The download link for the attachment is taken from the product page; its download must
        // return the exact PDF bytes.
        var link = System.Text.RegularExpressions.Regex.Match(page, "href=\"(/Attachment/Download\\?attachmentId=\\d+)\"").Groups[1].Value;
        Assert.Equal(pdf, await (await guest.GetAsync(link)).Content.ReadAsByteArrayAsync());

        // Sent again, the same picture and the same attachment are kept once.
        await Erp.PostAsync(shop, "/api/SynchroFileJob/syncFiles", new { Files = new[] { files[0], files[2] } });
        // A fixed wait, because a correct resend changes nothing that could be polled for.
        await Task.Delay(1000);
        Assert.Single(await Erp.HostRowsAsync<global::Nop.Core.Domain.Media.Picture>(shop), p => p.SeoFilename == "batoh-zezadu");
        // All download links on the page are still the single one found above, so no second
        // attachment was added.
        Assert.Equal(new[] { link }, System.Text.RegularExpressions.Regex.Matches(await guest.GetPageAsync("/horsky-batoh-30-l"),
            "/Attachment/Download\\?attachmentId=\\d+").Select(m => m.Value).Distinct());
    }

    /// <summary>
    /// Builds a multipart body with one file part in the "files" field, carrying its claimed
    /// SHA-256 (Base64) in the X-SHA256 header.
    /// </summary>
    private static MultipartFormDataContent Upload(string name, byte[] bytes, string claimedHash)
    {
        var part = new ByteArrayContent(bytes);
        part.Headers.Add("X-SHA256", claimedHash);
        return new MultipartFormDataContent { { part, "files", name } };
    }

    /// <summary>
    /// An upload whose header hash matches the bytes is saved under Uploads. Without credentials
    /// the upload gets 401, and with a hash that does not match the content it gets 400, with no
    /// file left behind.
    /// </summary>
    [Fact]
    public async Task Uploaded_files_are_kept_when_their_SHA256_matches_and_refused_when_not()
    {
        await using var shop = new Shop();
        var client = Erp.Client(shop);
        var folder = Path.Combine(Directory.GetCurrentDirectory(), "Uploads");
        // A fresh name for each run, so the file search below only finds this run's file.
        var name = $"cenik-{Guid.NewGuid():N}.csv";
        var bytes = Encoding.UTF8.GetBytes("kod;cena\nBAT-30;1890\n");
        // The Base64 SHA-256 of the exact bytes sent is what the part compares with.
        var hash = Convert.ToBase64String(System.Security.Cryptography.SHA256.HashData(bytes));

        var accepted = await client.PostAsync("/api/SynchroFileJob/sync/upload-files", Upload(name, bytes, hash));
        Assert.Equal(HttpStatusCode.OK, accepted.StatusCode);
        Assert.Equal(1, (await accepted.Content.ReadFromJsonAsync<System.Text.Json.JsonElement>()).GetProperty("files").GetInt32());
        // The stored file name ends with "-" plus the uploaded name, so the search uses that
        // pattern; exactly one file must match.
        var kept = Assert.Single(Directory.GetFiles(folder, "*-" + name));
        Assert.Equal(bytes, await System.IO.File.ReadAllBytesAsync(kept));
        // Removes the kept file so the checks below start with none.
        System.IO.File.Delete(kept);

        var anonymous = await shop.CreateClient().PostAsync("/api/SynchroFileJob/sync/upload-files", Upload(name, bytes, hash));
        Assert.Equal(HttpStatusCode.Unauthorized, anonymous.StatusCode);
        // A 32-byte value that is not the content's hash.
        var refused = await client.PostAsync("/api/SynchroFileJob/sync/upload-files", Upload(name, bytes, Convert.ToBase64String(new byte[32])));
        Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
        Assert.Equal("Hash mismatch for file " + name, await refused.Content.ReadAsStringAsync());
        Assert.Empty(Directory.GetFiles(folder, "*-" + name));
    }
}

/// <summary>
/// 035: price lists and price levels pushed by the ERP (api/SynchroPriceList/SynchroPriceList),
/// their admin screens and the prices the shop computes from them.
/// </summary>
public class PriceListTests
{
    /// <summary>
    /// Namespace prefix, under Part, of the price-list entities read with Erp.RowsAsync.
    /// </summary>
    private const string Lists = "SynchronizationPriceLists.Core.Domain.";

    /// <summary>
    /// A shop whose price-list sync is on, where the ERP knows the backpack and the poles
    /// ("P-BAT", "P-HOL") and Jan Novák ("C-NOVAK"), as the product and customer syncs leave them.
    /// </summary>
    private static async Task<Shop> ShopAsync()
    {
        // Turns on the price-list switch and seeds ERP product ids P-BAT (host 1) and P-HOL (host
        // 2), plus ERP customer C-NOVAK mapped to host customer 2.
        var shop = new Shop();
        await Erp.EnableAsync(shop, "SynchronizationPricelistsEnabled");
        await Erp.InsertAsync(shop, "SynchronizationProducts.Core.Domain.ProductExtender", new() { ["ExternalID"] = "P-BAT", ["NOPCProductID"] = 1 });
        await Erp.InsertAsync(shop, "SynchronizationProducts.Core.Domain.ProductExtender", new() { ["ExternalID"] = "P-HOL", ["NOPCProductID"] = 2 });
        await Erp.InsertAsync(shop, "SynchronizationCustomers.Core.Domain.CustomerExtender",
            new() { ["ExternalID"] = "C-NOVAK", ["NOPCCustomerID"] = 2, ["Code"] = "NOVAK", ["ExternalParentID"] = "", ["ICO"] = "" });
        return shop;
    }

    /// <summary>
    /// One price row of a list, keyed by its ERP price id; later syncs use that id to update or
    /// move the row.
    /// </summary>
    private static object Price(string id, string list, string product, decimal price) =>
        new { PriceListPriceID = id, PriceListID = list, ProductID = product, Price = price };

    /// <summary>
    /// Wholesale list "VO" with both products for Jan Novák, level "A" on it for him.
    /// </summary>
    private static async Task SyncAsync(Shop shop)
    {
        // Sends two lists, VO and AKCE; only VO has prices (backpack 1500, poles 800). Customer 2
        // is mapped to VO with order 1 and has level A, which is linked to VO. Level A has a price
        // (1400) only for the backpack's row PLP-1.
        await Erp.PostAsync(shop, "/api/SynchroPriceList/SynchroPriceList", new
        {
            PriceLists = new[] { new { PriceListId = "PL-VO", Name = "Velkoobchod", Code = "VO" }, new { PriceListId = "PL-AKCE", Name = "Akce", Code = "AKCE" } },
            PriceListPrices = new[] { Price("PLP-1", "PL-VO", "P-BAT", 1500), Price("PLP-2", "PL-VO", "P-HOL", 800) },
            PriceListCustomerMappings = new[] { new { PriceListID = "PL-VO", CustomerID = "C-NOVAK", Order = 1 } },
            PriceLevels = new[] { new { PriceLevelID = "LV-A", Name = "Hladina A", Code = "A" } },
            PriceLevelCustomerMappings = new[] { new { PriceLevelID = "LV-A", CustomerID = "C-NOVAK", Order = 1 } },
            PriceLevelPrices = new[] { new { PriceListPriceID = "PLP-1", PriceLevelID = "LV-A", Price = 1400m } },
            PriceLevelPriceListMappings = new[] { new { PriceListID = "PL-VO", PriceLevelID = "LV-A" } }
        });
        // The level-to-list mapping is polled as the last rows this envelope writes.
        await Erp.EventuallyAsync(() => Erp.RowsAsync(shop, Lists + "PriceLevelPriceListMapping"), rows => rows.Count == 1);
    }

    /// <summary>
    /// The same list twice in one envelope is stored once. A full sync afterwards still runs,
    /// leaving one level-list mapping and the lists VO and AKCE in that order.
    /// </summary>
    [Fact]
    public async Task A_price_list_repeated_in_one_envelope_is_stored_once_and_later_syncs_still_run()
    {
        await using var shop = await ShopAsync();
        var wholesale = new { PriceListId = "PL-VO", Name = "Velkoobchod", Code = "VO" };
        // The price levels are in the same envelope as the duplicated list.
        await Erp.PostAsync(shop, "/api/SynchroPriceList/SynchroPriceList",
            new { PriceLists = new[] { wholesale, wholesale }, PriceLevels = new[] { new { PriceLevelID = "LV-A", Name = "Hladina A", Code = "A" } } });
        // The price levels come after the price lists.
        Assert.Single(await Erp.EventuallyAsync(() => Erp.RowsAsync(shop, Lists + "PriceLevel"), rows => rows.Count == 1));

        // The full sync resends VO; it must not add a second VO row, and it adds AKCE.
        await SyncAsync(shop);
        Assert.Single(await Erp.RowsAsync(shop, Lists + "PriceLevelPriceListMapping"));
        Assert.Equal(new[] { "VO", "AKCE" }, (await Erp.RowsAsync(shop, Lists + "PriceList")).Select(l => (string)l.PriceListCode));
    }

    /// <summary>
    /// Checks every stored row of a full sync. ERP ids become host ids: products 1 and 2, customer
    /// 2, and the stored ids of the lists and levels.
    /// </summary>
    [Fact]
    public async Task Price_lists_prices_levels_and_customer_mappings_are_stored()
    {
        await using var shop = await ShopAsync();
        await SyncAsync(shop);

        var lists = await Erp.RowsAsync(shop, Lists + "PriceList");
        Assert.Equal(new[] { "VO:Velkoobchod:PL-VO", "AKCE:Akce:PL-AKCE" }, lists.Select(l => $"{l.PriceListCode}:{l.PriceListName}:{l.PriceListExternalId}"));
        // The first stored list is VO, because lists are stored in envelope order.
        var wholesale = (int)lists[0].Id;
        Assert.Equal(new[] { $"{wholesale}:1:1500:PLP-1", $"{wholesale}:2:800:PLP-2" },
            (await Erp.RowsAsync(shop, Lists + "PriceListPrice")).Select(p => $"{p.PriceListId}:{p.ProductId}:{p.Price:0}:{p.PriceListPriceExternalID}"));
        var listMapping = Assert.Single(await Erp.RowsAsync(shop, Lists + "PriceListCustomerMapping"));
        // Customer 2 mapped to the VO list with order 1.
        Assert.Equal((2, wholesale, 1), ((int)listMapping.CustomerId, (int)listMapping.PriceListId, (int)listMapping.Order));
        var level = Assert.Single(await Erp.RowsAsync(shop, Lists + "PriceLevel"));
        Assert.Equal(("A", "Hladina A", "LV-A"), ((string)level.PriceLevelCode, (string)level.PriceLevelName, (string)level.PriceLevelExternalId));
        var levelMapping = Assert.Single(await Erp.RowsAsync(shop, Lists + "PriceLevelCustomerMapping"));
        Assert.Equal((2, (int)level.Id), ((int)levelMapping.CustomerId, (int)levelMapping.PriceLevelId));
        // The level price row for PLP-1 is stored with level A's id and 1400.
        var levelPrice = Assert.Single(await Erp.RowsAsync(shop, Lists + "PriceLevelPriceListPriceMapping"));
        Assert.Equal(((int)level.Id, 1400m), ((int)levelPrice.PriceLevelId, (decimal)levelPrice.Price));
        Assert.Equal(wholesale, (int)Assert.Single(await Erp.RowsAsync(shop, Lists + "PriceLevelPriceListMapping")).PriceListId);
    }

    /// <summary>
    /// A later envelope with only prices: PLP-1 moves from VO to AKCE at 1450, and PLP-3 is added
    /// to AKCE. PLP-2 stays, so three rows are expected in all.
    /// </summary>
    [Fact]
    public async Task A_later_sync_moves_prices_to_the_list_it_names_and_adds_new_ones()
    {
        await using var shop = await ShopAsync();
        await SyncAsync(shop);
        await Erp.PostAsync(shop, "/api/SynchroPriceList/SynchroPriceList", new
        {
            PriceListPrices = new[] { Price("PLP-1", "PL-AKCE", "P-BAT", 1450), Price("PLP-3", "PL-AKCE", "P-HOL", 850) }
        });

        var prices = await Erp.EventuallyAsync(() => Erp.RowsAsync(shop, Lists + "PriceListPrice"), rows => rows.Count == 3);
        var sale = (int)(await Erp.RowsAsync(shop, Lists + "PriceList")).Single(l => l.PriceListCode == "AKCE").Id;
        // PLP-2 is left out before comparing the two AKCE rows.
        Assert.Equal(new[] { $"PLP-1:{sale}:1450", $"PLP-3:{sale}:850" },
            prices.Where(p => p.PriceListPriceExternalID != "PLP-2").Select(p => $"{p.PriceListPriceExternalID}:{p.PriceListId}:{p.Price:0}"));
    }

    /// <summary>
    /// A wrong password gets 401, no credentials get 401, and the right ones get 200 on
    /// testConnection. An envelope with an empty Products array is refused with 400.
    /// </summary>
    [Fact]
    public async Task Nothing_is_synced_while_the_switch_is_off_or_without_the_ERP_credentials()
    {
        await using var shop = new Shop();
        Assert.Equal(HttpStatusCode.Unauthorized, (await Erp.Client(shop, "<username>:wrong").GetAsync("/api/SynchroPriceList/testConnection")).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await shop.CreateClient().PostAsJsonAsync("/api/SynchroProductJob/syncProducts", new { })).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await Erp.Client(shop).GetAsync("/api/SynchroProductJob/testConnection")).StatusCode);
        var empty = await Erp.Client(shop).PostAsJsonAsync("/api/SynchroProductJob/syncProducts", new { Products = Array.Empty<object>() });
        Assert.Equal(HttpStatusCode.BadRequest, empty.StatusCode);

        // This Shop never turned the switches on, so these envelopes are accepted with 200 but
        // store nothing.
        await Erp.PostAsync(shop, "/api/SynchroPriceList/SynchroPriceList", new { PriceLists = new[] { new { PriceListId = "PL-VO", Name = "Velkoobchod", Code = "VO" } } });
        await Erp.PostAsync(shop, "/api/SynchroProductJob/syncProducts", new { Products = new[] { new { ExternalERPID = "P-NEW", Name = "Novinka", PartNumber = "NEW-1" } } });
        // A fixed wait, since there is nothing that should appear to poll for.
        await Task.Delay(1000);
        Assert.Empty(await Erp.RowsAsync(shop, Lists + "PriceList"));
        Assert.DoesNotContain(await Erp.HostRowsAsync<Product>(shop), p => p.Name == "Novinka");
    }

    /// <summary>
    /// Reads the antiforgery token from the price list index page; each JSON post fetches a fresh
    /// one.
    /// </summary>
    private static async Task<string> TokenAsync(Browser admin) =>
        System.Text.RegularExpressions.Regex.Match(await admin.GetPageAsync("/Admin/PriceList/PriceListIndex"),
            "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;

    /// <summary>
    /// Posts to one of the controller's JSON actions (grids, row updates and deletes) as its pages do.
    /// </summary>
    private static async Task<System.Text.Json.JsonElement> JsonAsync(Browser admin, string action, Dictionary<string, string> fields)
    {
        // Adds the token to the caller's dictionary, which is changed in place.
        fields["__RequestVerificationToken"] = await TokenAsync(admin);
        return await admin.PostAsync("/Admin/PriceList/" + action, new FormUrlEncodedContent(fields));
    }

    private static async Task<List<System.Text.Json.JsonElement>> GridAsync(Browser admin, string action, Dictionary<string, string> fields)
    {
        // Asks for the first page of up to 100 rows, so these grids come back whole.
        fields["Page"] = "1";
        fields["PageSize"] = "100";
        // Grid rows are in the "data" array of the JSON answer.
        return (await JsonAsync(admin, action, fields)).GetProperty("data").EnumerateArray().ToList();
    }

    /// <summary>
    /// Returns the final path after redirects, which shows where the save or save-continue buttons
    /// led.
    /// </summary>
    private static async Task<string> PostFormAsync(Browser admin, string formUrl, Dictionary<string, string> fields, string? postUrl = null)
    {
        var response = await admin.PostFormAsync(formUrl, fields, postUrl);
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return response.RequestMessage!.RequestUri!.AbsolutePath;
    }

    /// <summary>
    /// With save-continue, the created list opens its details page (id 1); with save, the index
    /// opens. Posting the first list's products twice adds each product once. Prices are edited and
    /// deleted through the grid's JSON actions, list 2 is made the default, and deleting list 1
    /// removes its prices.
    /// </summary>
    [Fact]
    public async Task Price_lists_are_created_edited_priced_made_default_and_deleted_in_the_admin()
    {
        await using var shop = new Shop();
        var admin = await shop.SignInAsync(Shop.AdminEmail, Shop.AdminPassword);
        var menu = await admin.GetPageAsync("/Admin");
        Assert.Contains("href=\"/Admin/PriceList/PriceListIndex\"", menu);
        Assert.Contains("href=\"/Admin/PriceList/PriceLevelIndex\"", menu);

        Assert.Equal("/Admin/PriceList/PriceListDetails/1",
            await PostFormAsync(admin, "/Admin/PriceList/Create", new() { ["Name"] = "Velkoobchod", ["Code"] = "VO", ["save-continue"] = "" }));
        Assert.Equal("/Admin/PriceList/PriceListIndex", await PostFormAsync(admin, "/Admin/PriceList/Create", new() { ["Name"] = "Akce", ["Code"] = "AKCE", ["save"] = "" }));
        // Renames list 2 through Edit; the index then shows the new name in its inputs.
        await PostFormAsync(admin, "/Admin/PriceList/PriceListIndex", new() { ["Id"] = "2", ["Name"] = "Akce léto", ["Code"] = "AKCE" }, "/Admin/PriceList/Edit");
        var index = await admin.GetPageAsync("/Admin/PriceList/PriceListIndex");
        Assert.Contains("value=\"Velkoobchod\"", index);
        Assert.Contains("value=\"Akce léto\"", index);

        // Adds product 3 to list 2 at 500; the details page of list 2 comes back.
        Assert.Equal("/Admin/PriceList/PriceListDetails/2",
            await PostFormAsync(admin, "/Admin/PriceList/PriceListDetails/2", new() { ["PriceListId"] = "2", ["ProductId"] = "3", ["Price"] = "500" }, "/Admin/PriceList/AddPriceListPrice"));
        // Run twice on purpose; the grid below still has three rows, one per product, in the order
        // shown.
        await admin.GetPageAsync("/Admin/PriceList/AddAllProducts/1");
        await admin.GetPageAsync("/Admin/PriceList/AddAllProducts/1");
        var prices = await GridAsync(admin, "ProductPriceListPriceList", new() { ["PriceListId"] = "1" });
        Assert.Equal(new[] { "Horský batoh 30 l (BAT-30)", "Trekové hole (HOL-2)", "Čelovka 300 lm (CEL-300)" }, prices.Select(p => p.GetProperty("productName").GetString()));
        // SearchProductName filters the grid to the poles ("hole").
        var poles = Assert.Single(await GridAsync(admin, "ProductPriceListPriceList", new() { ["PriceListId"] = "1", ["SearchProductName"] = "hole" }));
        var polesId = poles.GetProperty("id").GetInt32().ToString();
        // The grid's update action changes only the price of that row.
        Assert.True((await JsonAsync(admin, "ProductPriceListPriceUpdate", new() { ["id"] = polesId, ["price"] = "800" })).GetProperty("result").GetBoolean());
        Assert.Equal(800m, Assert.Single(await GridAsync(admin, "ProductPriceListPriceList", new() { ["PriceListId"] = "1", ["SearchProductName"] = "hole" })).GetProperty("price").GetDecimal());
        Assert.True((await JsonAsync(admin, "ProductPriceListPriceDelete", new() { ["id"] = polesId })).GetProperty("result").GetBoolean());
        // Deleting the poles' row from list 1 leaves list 2's price of 500 untouched.
        Assert.Equal(500m, Assert.Single(await GridAsync(admin, "ProductPriceListPriceList", new() { ["PriceListId"] = "2" })).GetProperty("price").GetDecimal());

        await admin.GetPageAsync("/Admin/PriceList/PriceListSetDefault/2");
        // Making list 2 the default writes the setting
        // DataSynchronizationSettings.DefaultPriceListId.
        Assert.Contains(await Erp.HostRowsAsync<Setting>(shop), s => s.Name == "DataSynchronizationSettings.DefaultPriceListId" && s.Value == "2");
        Assert.Equal("/Admin/PriceList/PriceListIndex", (await admin.GetAsync("/Admin/PriceList/PriceListDelete/1")).RequestMessage!.RequestUri!.AbsolutePath);
        Assert.DoesNotContain("value=\"Velkoobchod\"", await admin.GetPageAsync("/Admin/PriceList/PriceListIndex"));
        Assert.DoesNotContain(await Erp.RowsAsync(shop, Lists + "PriceListPrice"), p => p.PriceListId == 1);
    }

    /// <summary>
    /// Level B is created after ERP level A, so it gets id 2. It is linked to the wholesale list
    /// (id 1) through the popup and reordered. Then both levels' prices are edited from the list
    /// price's popup. Finally B's link is removed, and deleting level A takes its list and customer
    /// mappings with it.
    /// </summary>
    [Fact]
    public async Task Price_levels_are_created_linked_to_a_list_priced_and_deleted_in_the_admin()
    {
        await using var shop = await ShopAsync();
        await SyncAsync(shop);
        var admin = await shop.SignInAsync(Shop.AdminEmail, Shop.AdminPassword);
        var created = await admin.PostFormAsync("/Admin/PriceList/CreatePriceLevel", new() { ["Name"] = "Hladina B", ["Code"] = "B", ["Price"] = "0", ["save"] = "" });
        Assert.Equal("/Admin/PriceList/PriceLevelIndex", created.RequestMessage!.RequestUri!.AbsolutePath);
        Assert.Contains("value=\"Hladina B\"", await created.Content.ReadAsStringAsync());
        // Renames level 2 through EditPriceLevel.
        await PostFormAsync(admin, "/Admin/PriceList/PriceLevelIndex", new() { ["Id"] = "2", ["Name"] = "Hladina B2", ["Code"] = "B", ["Price"] = "0" }, "/Admin/PriceList/EditPriceLevel");
        Assert.Contains("value=\"Hladina B2\"", await admin.GetPageAsync("/Admin/PriceList/PriceLevelIndex"));

        // Level B joins the wholesale list (1), next to level A from the ERP.
        Assert.Contains("Velkoobchod", await admin.GetPageAsync("/Admin/PriceList/PriceLevelDetails/1"));
        // The popup lists levels for list 1 in the grid named in its page; both A and B are
        // offered.
        var popup = await admin.GetPageAsync("/Admin/PriceList/PriceLevelPriceListAddPopup?priceListId=1");
        Assert.Contains("PriceLevelPriceListAddPopupList", popup);
        Assert.Equal(new[] { "A", "B" }, (await GridAsync(admin, "PriceLevelPriceListAddPopupList", new() { ["PriceListId"] = "1" })).Select(l => l.GetProperty("code").GetString()));
        // Posting the selection links level 2 and answers with a page that closes the popup
        // window.
        Assert.Contains("window.close()", await (await admin.PostFormAsync("/Admin/PriceList/PriceLevelPriceListAddPopup?priceListId=1",
            new() { ["PriceListId"] = "1", ["SelectedPriceLevelIds"] = "2", ["save"] = "" })).Content.ReadAsStringAsync());
        var linked = await GridAsync(admin, "PriceLevelPriceListMappingList", new() { ["PriceListId"] = "1" });
        Assert.Equal(new[] { "A", "B" }, linked.Select(l => l.GetProperty("code").GetString()));
        // linked[1] is level B; its order is set to 2.
        Assert.True((await JsonAsync(admin, "PriceLevelPriceListUpdate", new() { ["id"] = linked[1].GetProperty("id").ToString(), ["order"] = "2" })).GetProperty("result").GetBoolean());
        Assert.Equal(2, (await GridAsync(admin, "PriceLevelPriceListMappingList", new() { ["PriceListId"] = "1" }))[1].GetProperty("order").GetInt32());

        // The backpack's wholesale price (1) with its price for each level: A has 1400 from the ERP, B none yet.
        var edit = await admin.GetPageAsync("/Admin/PriceList/PriceLevelPriceEditPopup/1");
        // Popup for price list price 1, the backpack's wholesale price; the page names the product
        // with its SKU.
        Assert.Contains("Horský batoh 30 l (BAT-30)", edit);
        // Changes the list price to 1550 and level A's existing row (Id 1) to 1390, and adds a row
        // for level B. Its Id of 0 makes the save create the row with 1350.
        var response = await admin.PostFormAsync("/Admin/PriceList/PriceLevelPriceEditPopup/1", new()
        {
            ["Id"] = "1", ["PriceListId"] = "1", ["Price"] = "1550", ["PriceLevelPrices[0].Id"] = "1", ["PriceLevelPrices[0].PriceLevelId"] = "1", ["PriceLevelPrices[0].Price"] = "1390",
            ["PriceLevelPrices[1].Id"] = "0", ["PriceLevelPrices[1].PriceLevelId"] = "2", ["PriceLevelPrices[1].Price"] = "1350", ["save-continue"] = ""
        });
        Assert.Equal("/Admin/PriceList/PriceLevelPriceEditPopup/1", response.RequestMessage!.RequestUri!.AbsolutePath);
        // Level price rows read back as "level:price", in row order.
        Assert.Equal(new[] { "1:1390", "2:1350" }, (await Erp.RowsAsync(shop, Lists + "PriceLevelPriceListPriceMapping")).Select(m => $"{m.PriceLevelId}:{m.Price:0}"));
        Assert.Equal(1550m, (decimal)(await Erp.RowsAsync(shop, Lists + "PriceListPrice")).First().Price);

        // Removes level B's link to the list; the action name is used as it stands.
        Assert.True((await JsonAsync(admin, "PriceLevePriceListMappingDelete", new() { ["id"] = linked[1].GetProperty("id").ToString() })).GetProperty("result").GetBoolean());
        // Deleting level 1 (A) redirects to the index and leaves only level B.
        Assert.Equal("/Admin/PriceList/PriceLevelIndex", (await admin.GetAsync("/Admin/PriceList/PriceLevelDelete/1")).RequestMessage!.RequestUri!.AbsolutePath);
        Assert.Equal(new[] { "B" }, (await Erp.RowsAsync(shop, Lists + "PriceLevel")).Select(l => (string)l.PriceLevelCode));
        // Level A was the only linked level left, and customer 2 had only level A, so both mapping
        // tables are empty.
        Assert.Empty(await Erp.RowsAsync(shop, Lists + "PriceLevelPriceListMapping"));
        Assert.Empty(await Erp.RowsAsync(shop, Lists + "PriceLevelCustomerMapping"));
    }

    /// <summary>
    /// The customer edit page of customer 4 holds the price-list card and loads its grid for that
    /// customer. List AKCE and level A are assigned through the popups, and the list mapping's
    /// order is changed and then deleted. Customer 2's ERP mapping stays in place throughout.
    /// </summary>
    [Fact]
    public async Task The_customer_page_shows_and_assigns_the_customers_price_lists_and_levels()
    {
        await using var shop = await ShopAsync();
        await SyncAsync(shop);
        var admin = await shop.SignInAsync(Shop.AdminEmail, Shop.AdminPassword);
        var page = await admin.GetPageAsync("/Admin/Customer/Edit/4");
        Assert.Contains("class=\"card customer-price-lists\"", page);
        Assert.Contains("CustomerMappingList', { CustomerId: 4 }", page);

        Assert.Contains("ConsumerPriceListAddPopupList", await admin.GetPageAsync("/Admin/PriceList/PriceListCustomerAddPopup?customerId=4"));
        // The popup grid filtered by code "AK" finds only AKCE, so VO is not offered.
        Assert.Equal(new[] { "AKCE" }, (await GridAsync(admin, "ConsumerPriceListAddPopupList", new() { ["CustomerId"] = "4", ["SearchPriceListCode"] = "AK" })).Select(l => l.GetProperty("code").GetString()));
        // Assigns list 2 (AKCE) and then level 1 (A) to customer 4.
        await admin.PostFormAsync("/Admin/PriceList/PriceListCustomerAddPopup?customerId=4", new() { ["CustomerId"] = "4", ["SelectedPriceListIds"] = "2", ["save"] = "" });
        await admin.PostFormAsync("/Admin/PriceList/PriceLevelCustomerAddPopup?customerId=4", new() { ["CustomerId"] = "4", ["SelectedPriceLevelIds"] = "1", ["save"] = "" });

        var lists = await GridAsync(admin, "PriceListCustomerMappingList", new() { ["CustomerId"] = "4" });
        Assert.Equal(new[] { "Akce" }, lists.Select(l => l.GetProperty("name").GetString()));
        Assert.Equal(new[] { "Hladina A" }, (await GridAsync(admin, "PriceLevelCustomerMappingList", new() { ["CustomerId"] = "4" })).Select(l => l.GetProperty("name").GetString()));
        var listMapping = lists[0].GetProperty("id").ToString();
        Assert.True((await JsonAsync(admin, "PriceListCustomerMappingUpdate", new() { ["id"] = listMapping, ["order"] = "3" })).GetProperty("result").GetBoolean());
        Assert.Equal(3, Assert.Single(await GridAsync(admin, "PriceListCustomerMappingList", new() { ["CustomerId"] = "4" })).GetProperty("order").GetInt32());
        Assert.True((await JsonAsync(admin, "PriceListCustomerMappingDelete", new() { ["id"] = listMapping })).GetProperty("result").GetBoolean());
        Assert.Empty(await GridAsync(admin, "PriceListCustomerMappingList", new() { ["CustomerId"] = "4" }));
        // Jan Novák's mapping from the ERP is untouched.
        Assert.Single(await GridAsync(admin, "PriceListCustomerMappingList", new() { ["CustomerId"] = "2" }));
    }

    /// <summary>
    /// Forms that do not bind, or are not valid, come back with status 200 and the values that were
    /// typed. A list Id of "nový" does not bind, and a level price of "levně" is not a number. The
    /// later edit with the bad price leaves the stored level name unchanged.
    /// </summary>
    [Fact]
    public async Task A_price_level_whose_price_is_no_number_or_a_price_list_form_that_does_not_bind_is_shown_again()
    {
        await using var shop = new Shop();
        var admin = await shop.SignInAsync(Shop.AdminEmail, Shop.AdminPassword);
        var list = await admin.PostFormAsync("/Admin/PriceList/Create", new() { ["Id"] = "nový", ["Name"] = "Akce", ["Code"] = "AKCE", ["save"] = "" });
        Assert.Equal(HttpStatusCode.OK, list.StatusCode);
        Assert.Contains("value=\"Akce\"", await list.Content.ReadAsStringAsync());
        var form = await admin.PostFormAsync("/Admin/PriceList/CreatePriceLevel", new() { ["Name"] = "Hladina C", ["Code"] = "C", ["Price"] = "levně", ["save"] = "" });
        Assert.Equal(HttpStatusCode.OK, form.StatusCode);
        Assert.Contains("value=\"Hladina C\"", await form.Content.ReadAsStringAsync());
        // A valid create with price 10 stores level C, which gets id 1 in this empty shop.
        await PostFormAsync(admin, "/Admin/PriceList/CreatePriceLevel", new() { ["Name"] = "Hladina C", ["Code"] = "C", ["Price"] = "10", ["save"] = "" });

        // Editing level 1 with a non-numeric price must not rename it.
        var index = await admin.PostFormAsync("/Admin/PriceList/PriceLevelIndex", new() { ["Id"] = "1", ["Name"] = "Hladina C2", ["Code"] = "C", ["Price"] = "levně" }, "/Admin/PriceList/EditPriceLevel");
        Assert.Equal(HttpStatusCode.OK, index.StatusCode);
        Assert.Equal(new[] { "Hladina C" }, (await Erp.RowsAsync(shop, Lists + "PriceLevel")).Select(l => (string)l.PriceLevelName));
    }

    /// <summary>
    /// Computes the final price that the host's price calculation gives a product for one customer
    /// in store 1, inside its own service scope.
    /// </summary>
    private static async Task<decimal> PriceAsync(Shop shop, int productId, int customerId)
    {
        var price = 0m;
        await shop.WithServicesAsync(async services =>
        {
            var product = await services.GetRequiredService<global::Nop.Services.Catalog.IProductService>().GetProductByIdAsync(productId);
            var customer = await services.GetRequiredService<global::Nop.Services.Customers.ICustomerService>().GetCustomerByIdAsync(customerId);
            var store = await services.GetRequiredService<IRepository<Store>>().GetByIdAsync(1);
            price = (await services.GetRequiredService<global::Nop.Services.Catalog.IPriceCalculationService>().GetFinalPriceAsync(product, customer, store)).finalPrice;
        });
        return price;
    }

    /// <summary>
    /// A guest sees the backpack's own price, 1890. Customer 2, with the wholesale list, sees 1500
    /// on the product page and in the cart.
    /// </summary>
    [Fact]
    public async Task A_signed_in_customer_sees_the_price_of_his_price_list_on_the_product_page_and_in_the_cart()
    {
        await using var shop = await ShopAsync();
        await SyncAsync(shop);
        Assert.Contains("1890", await shop.Browse().GetPageAsync("/horsky-batoh-30-l"));
        var customer = await shop.SignInAsync(Shop.CustomerEmail, Shop.CustomerPassword);
        Assert.Contains("1500", await customer.GetPageAsync("/horsky-batoh-30-l"));
        await customer.AddToCartAsync("/horsky-batoh-30-l", 1, 1);
        Assert.Contains("1500", await customer.GetPageAsync("/cart"));
    }

    /// <summary>
    /// The backpack for customer 2 costs 1500, the VO list price (level A has a 1400 row for it).
    /// The poles cost 990, the product's own price, even though VO lists them at 800. Customer 1
    /// has no list, so the backpack is 1890. After AKCE is made the default with a backpack price
    /// of 1700, customer 1 gets 1700 and the poles stay at 990. Customer 2 still gets 1500 from VO.
    /// </summary>
    [Fact]
    public async Task The_price_comes_from_a_list_whose_level_the_customer_has_else_from_the_default_list_or_the_product()
    {
        await using var shop = await ShopAsync();
        await SyncAsync(shop);
        Assert.Equal(1500m, await PriceAsync(shop, 1, 2));
        // The poles' wholesale price has no price for Jan Novák's level: the product's own price.
        Assert.Equal(990m, await PriceAsync(shop, 2, 2));
        Assert.Equal(1890m, await PriceAsync(shop, 1, 1));

        // Adds a backpack price to AKCE; three price rows show it was stored.
        await Erp.PostAsync(shop, "/api/SynchroPriceList/SynchroPriceList", new { PriceListPrices = new[] { Price("PLP-3", "PL-AKCE", "P-BAT", 1700) } });
        await Erp.EventuallyAsync(() => Erp.RowsAsync(shop, Lists + "PriceListPrice"), rows => rows.Count == 3);
        var admin = await shop.SignInAsync(Shop.AdminEmail, Shop.AdminPassword);
        await admin.GetPageAsync("/Admin/PriceList/PriceListSetDefault/2");
        Assert.Equal(1700m, await PriceAsync(shop, 1, 1));
        Assert.Equal(990m, await PriceAsync(shop, 2, 1));
        Assert.Equal(1500m, await PriceAsync(shop, 1, 2));
    }

    /// <summary>
    /// Customer 2 also gets AKCE with order 2, where the backpack costs 1450, and level A has a
    /// price there too. By order, VO (order 1) wins at 1500. Once LowestPricePriority is on, the
    /// cheaper AKCE price of 1450 wins.
    /// </summary>
    [Fact]
    public async Task With_the_lowest_price_first_the_cheapest_of_the_customers_lists_wins()
    {
        await using var shop = await ShopAsync();
        await SyncAsync(shop);
        await Erp.PostAsync(shop, "/api/SynchroPriceList/SynchroPriceList", new
        {
            PriceListPrices = new[] { Price("PLP-3", "PL-AKCE", "P-BAT", 1450) },
            PriceListCustomerMappings = new[] { new { PriceListID = "PL-AKCE", CustomerID = "C-NOVAK", Order = 2 } },
            PriceLevelPrices = new[] { new { PriceListPriceID = "PLP-3", PriceLevelID = "LV-A", Price = 1400m } },
            PriceLevelPriceListMappings = new[] { new { PriceListID = "PL-AKCE", PriceLevelID = "LV-A" } }
        });
        // Two level-list mappings (VO and AKCE) show that this envelope has been processed.
        await Erp.EventuallyAsync(() => Erp.RowsAsync(shop, Lists + "PriceLevelPriceListMapping"), rows => rows.Count == 2);
        Assert.Equal(1500m, await PriceAsync(shop, 1, 2));

        var admin = await shop.SignInAsync(Shop.AdminEmail, Shop.AdminPassword);
        // Saves the part's settings form with LowestPricePriority on; OrderSyncDays is sent along
        // with it.
        await PostFormAsync(admin, "/Admin/DataSynchronization/Configure", new() { ["OrderSyncDays"] = "10", ["LowestPricePriority"] = "true" });
        Assert.Equal(1450m, await PriceAsync(shop, 1, 2));
    }

}

/// <summary>
/// 035: its checkout model factory in place of the host's (and 026's).
/// </summary>
public class ErpCheckoutTests
{
    /// <summary>
    /// Posts a new address on one checkout step. The fields are named with the step's prefix, and
    /// address_attribute_1 carries the address type.
    /// </summary>
    private static async Task AddAddressAsync(Browser customer, string step, string prefix, string street, string addressType)
    {
        var response = await customer.PostFormAsync($"/checkout/{step}", new()
        {
            [prefix + ".FirstName"] = "Jan", [prefix + ".LastName"] = "Novák", [prefix + ".Email"] = Shop.CustomerEmail, [prefix + ".Address1"] = street,
            [prefix + ".City"] = "Brno", [prefix + ".ZipPostalCode"] = "602 00", [prefix + ".CountryId"] = "1", ["address_attribute_1"] = addressType
        });
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
    }

    /// <summary>
    /// For each offered address item, takes the text between the first and second comma of its
    /// summary span, which here is the street.
    /// </summary>
    private static List<string> Offered(string page) =>
        System.Text.RegularExpressions.Regex.Matches(page, "<div class=\"address-item\"[^>]*>\\s*<span>[^<]*, ([^,<]+), [^<]*</span>").Select(m => m.Groups[1].Value).ToList();

    /// <summary>
    /// The billing step offers only the address saved with type 1, and the shipping step only the
    /// one with type 2.
    /// </summary>
    [Fact]
    public async Task Checkout_offers_billing_addresses_for_billing_and_delivery_addresses_for_shipping()
    {
        await using var shop = new Shop();
        var customer = await shop.SignInAsync(Shop.CustomerEmail, Shop.CustomerPassword);
        await customer.AddToCartAsync("/horsky-batoh-30-l", 1, 1);
        // Address type values: 1 Billing, 2 Delivery (the "Address Type" attribute the part installs).
        await AddAddressAsync(customer, "billingaddress", "BillingNewAddress", "Fakturační 1", "1");
        await AddAddressAsync(customer, "shippingaddress", "ShippingNewAddress", "Dodací 2", "2");

        Assert.Equal(new[] { "Fakturační 1" }, Offered(await customer.GetPageAsync("/checkout/billingaddress")));
        Assert.Equal(new[] { "Dodací 2" }, Offered(await customer.GetPageAsync("/checkout/shippingaddress")));
    }
}
