/*
 * Updates nopCommerce products from an envelope of ERP product data and returns a plain-text
 * report. UpdateProducts resolves each DTO's ERP id to a ProductExtender and then to the mapped
 * Product. It compares name, part number and short description, writes changed rows through one
 * raw SQL connection, and rebuilds the URL slug of each renamed product. The chunked loaders keep
 * each repository query to at most 1000 ids, and the apply helpers record failures row by row
 * instead of stopping. The report builder, error counter and phase timers are instance fields
 * shared by all methods and kept across calls on the same instance.
 */
using Fendalia.Nop.Utils.Extensions;
using Fendalia.Plugin.Widgets.DataSynchronization.Shared.Api.Services.Interfaces;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCategories.Core.Domain;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationProducts.Api.DTOs;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationProducts.Core.Domain;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Media;
using Nop.Data;
using Nop.Services.Catalog;
using Nop.Services.Media;
using Nop.Services.Seo;
using System.Data;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationProducts.Services.Helpers;

//Update products script
public sealed class ProductUpdateProcessorTest
{
    private readonly IRepository<Product> _productRepository;
    private readonly IRepository<ProductExtender> _productExtenderRepository;
    private readonly IPictureService _pictureService;
    private readonly IRepository<ProductPicture> _productPictureRepository;
    private readonly IRepository<Picture> _pictureRepository;
    private readonly IApiRequestExecutor _CreateApiRequest;
    /// <summary>
    /// Counts every failure written to _sb: a missing product, a failed SQL row, a failed slug
    /// save, a failed link write or a whole-run exception. The total is printed at the end of the
    /// report.
    /// </summary>
    private int _updateErrors = 0;
    private readonly IRepository<ProductCategory> _productCategoryRepository;
    private readonly IRepository<Category> _categoryRepository;
    private readonly IRepository<CategoryExtender> _categoryExtenderRepository;
    private readonly IUrlRecordService _urlRecordService;
    private readonly ProductUnitHelper _productUnitHelper;
    private readonly Nop.Services.Logging.ILogger _Logger;
    /// <summary>
    /// Collects error lines from UpdateProducts and the apply helpers, followed by the closing
    /// timing summary. UpdateProducts returns its full text.
    /// </summary>
    private readonly StringBuilder _sb = new StringBuilder();
    private readonly string _connectionString;


    public ProductUpdateProcessorTest(
               IRepository<Product> productRepository,
               IRepository<ProductExtender> productExtender,
               IConfiguration configuration,
               IApiRequestExecutor createApiRequest,
               IPictureService pictureService,
               IRepository<Picture> pictureRepository,
               IRepository<ProductCategory> productCategoryRepository,
               IRepository<Category> categoryRepository,
               IRepository<CategoryExtender> categoryExtenderRepository,
               IUrlRecordService urlRecordService,
               ProductUnitHelper productUnitHelper
,
            IRepository<ProductPicture> productPictureRepository,
            Nop.Services.Logging.ILogger logger
           )
    {
        _productRepository = productRepository; //nop admin
        _productExtenderRepository = productExtender; //DataSynchronization external provider mapper
        // Read once here for ApplyProductUpdatesAsync, which opens its own SqlConnection instead
        // of going through a repository.
        _connectionString = configuration.GetConnectionString("ConnectionString");
        _pictureService = pictureService;
        _pictureRepository = pictureRepository;
        _productPictureRepository = productPictureRepository;
        _productCategoryRepository = productCategoryRepository;
        _categoryRepository = categoryRepository;
        _categoryExtenderRepository = categoryExtenderRepository;
        _urlRecordService = urlRecordService;
        _productUnitHelper = productUnitHelper;
        _CreateApiRequest = createApiRequest;
        _Logger = logger;
    }

    // timers for DB phases
    private long _tProductUpdateMs = 0;
    /// <summary>
    /// Like the product update timer, these add up over every call on this instance and are printed
    /// as TimeSpan values in the report.
    /// </summary>
    private long _tCategoryMapMs = 0;
    private long _tUnitsMs = 0;

    /// <summary>
    /// One pending UPDATE for a product. All three values replace their columns, so a null part or
    /// description is written as NULL.
    /// </summary>
    private sealed class ProductUpdateRow
    {
        public int ProductId { get; set; }
        public string NewName { get; set; } = "";
        public string? NewPart { get; set; }
        public string? NewDesc { get; set; }
    }

    /// <summary>
    /// A wanted product-to-category link, which ApplyProductCategoryUpsertsAsync resolves against
    /// the existing links.
    /// </summary>
    private sealed class CategoryUpsertRow
    {
        public int ProductId { get; set; }
        public int CategoryId { get; set; }
    }

    /// <summary>
    /// A renamed product whose slug is rebuilt from NewName after the product rows are written.
    /// </summary>
    private sealed class SlugUpdateRow
    {
        public int ProductId { get; set; }
        public string NewName { get; set; } = "";
    }

    /// <summary>
    /// Returns early with a short message, and without the timing report, when there are no DTOs,
    /// no matching extenders or no mapped products. Otherwise it loads what it needs in chunked
    /// queries, builds the batches in memory and then applies them, so most failures end up as
    /// report lines rather than exceptions.
    /// </summary>
    public async Task<string> UpdateProducts(EnvelopeProductDTO envelope)
    {
        var sw = Stopwatch.StartNew();

        // A null envelope gives an empty list, which leads to the first early return.
        var productDTOs = envelope?.Products.ToList() ?? new List<ProductDTO>(0);
        if (productDTOs.Count == 0) return "No products to update.";

        try
        {
            // Load all extenders for all DTOs (prevents repeated queries)
            var erpIds = productDTOs
                .Select(d => d.ExternalERPID)
                .Distinct()
                .ToList();

            var extenderByErpId = await LoadExtendersByErpIdsAsync(erpIds);
            if (extenderByErpId.Count == 0) return "No matching ProductExtenders found for provided ERP IDs.";

            // Map NOP product IDs from extenders present
            var nopProductIds = extenderByErpId.Values
                .Where(e => e.NOPCProductID > 0)
                .Select(e => e.NOPCProductID)
                .Distinct()
                .ToList();

            // Extenders whose NOPCProductID is zero or less were filtered out above, so their DTOs
            // are later reported as "Product not found".
            var productIdMap = await LoadProductsByIdsAsync(nopProductIds);
            if (productIdMap.Count == 0) return "No mapped nopCommerce Products found for the given ProductExtenders.";

            // Pre-lookup DTOs by ERP (avoid repeated LINQ search in loops)
            var dtoByErp = productDTOs.GroupBy(d => d.ExternalERPID.ToString()).ToDictionary(g => g.Key, g => g.Last());

            // -------- Preload category map once --------
            var categoryErpIds = (envelope?.Categories
                .Select(c => c.CategoryId)
                .Distinct() ?? Enumerable.Empty<string>())
                .ToList();

            // Maps ERP category ids to nop category ids. An ERP id with no category extender is
            // simply absent from the map.
            var erpToNopCategoryId = await LoadCategoryErpToNopIdMapAsync(categoryErpIds);

            // Current ProductCategory map (existing links) for all imported products
            var currentProductCategoryMap = await LoadProductCategoryMapAsync(nopProductIds);

            // Collect changes first
            var desiredCategoryUpserts = new List<CategoryUpsertRow>(nopProductIds.Count);
            var slugBatch = new List<SlugUpdateRow>(nopProductIds.Count);
            var unitsBatch = new List<UnitsUpdateRow>(nopProductIds.Count);
            var productUpdateBatch = new List<ProductUpdateRow>(nopProductIds.Count);

            // Iterates the extenders rather than the DTOs, so a DTO whose ERP id has no extender
            // is skipped without a message. When the envelope repeats an ERP id, dtoByErp keeps
            // the last DTO: for two "A12" DTOs named "X" and then "Y", "Y" is the one compared.
            foreach (var kvp in extenderByErpId)
            {
                var erpKey = kvp.Key;
                var extender = kvp.Value;

                if (!dtoByErp.TryGetValue(erpKey, out var currentDto))
                    continue;

                var productId = extender.NOPCProductID;

                // Reached when the extender points to a product id that was not loaded, including
                // ids of zero or less. The row is counted as an error and skipped.
                if (!productIdMap.TryGetValue(productId, out var productToUpdate))
                {
                    _updateErrors++;
                    _sb.AppendLine($"Product not found: ProductId={productId}, ExtenderId={extender.Id}");
                    continue;
                }
               
                // Product base fields
                var nameChanged = !string.Equals(productToUpdate.Name ?? "", currentDto.Name ?? "", StringComparison.Ordinal);
                // Null and empty count as equal, and comparison is ordinal. So "Bolt" against
                // "bolt" is a change, but null against "" is not.
                var partChanged = !string.Equals(productToUpdate.ManufacturerPartNumber ?? "", currentDto.PartNumber ?? "", StringComparison.Ordinal);
                var descChanged = !string.Equals(productToUpdate.ShortDescription ?? "", currentDto.Description ?? "", StringComparison.Ordinal);

                // A change in any one field queues all three values, so the UPDATE also rewrites
                // the unchanged columns with their current data.
                if (nameChanged || partChanged || descChanged)
                {
                    productUpdateBatch.Add(new ProductUpdateRow
                    {
                        ProductId = productId,
                        NewName = currentDto.Name ?? "",
                        NewPart = currentDto.PartNumber,
                        NewDesc = currentDto.Description
                    });

                    // Only a name change needs a new slug. Part number and description changes
                    // leave URL records alone.
                    if (nameChanged)
                        slugBatch.Add(new SlugUpdateRow { ProductId = productId, NewName = currentDto.Name ?? "" });
                }
            }

            // Apply product row updates (one connection for all rows)
            if (productUpdateBatch.Count > 0)
            {
                // Times only the SQL phase. The result is added to the field, so the reported
                // total includes earlier calls.
                var sw2 = Stopwatch.StartNew();
                await ApplyProductUpdatesAsync(productUpdateBatch);
                sw2.Stop();
                _tProductUpdateMs += sw2.ElapsedMilliseconds;
            }

            // Apply category upserts (bulk where possible)
            if (desiredCategoryUpserts.Count > 0)
            {
                var sw3 = Stopwatch.StartNew();
                // The helper changes currentProductCategoryMap in place as it inserts and updates
                // links.
                await ApplyProductCategoryUpsertsAsync(desiredCategoryUpserts, currentProductCategoryMap);
                sw3.Stop();
                _tCategoryMapMs += sw3.ElapsedMilliseconds;
            }

            if (slugBatch.Count > 0)
            {
                // Runs after the product rows are written, one product at a time. A failure for
                // one product is logged and counted, and the loop moves on.
                foreach (var u in slugBatch)
                {
                    try
                    {
                        if (!string.IsNullOrWhiteSpace(u.NewName))
                        {
                            // The two true flags are passed to GetSeNameAsync as given; the
                            // resulting name is made unique and then saved for the product with
                            // language id 0.
                            var seName = await _urlRecordService.GetSeNameAsync(u.NewName, true, true);
                            // A new Product carrying only the Id stands in for the entity, so the
                            // checked and saved slug belongs to that product id.
                            seName = await _urlRecordService.ValidateSeNameAsync(new Product { Id = u.ProductId }, seName, u.NewName, true);
                            await _urlRecordService.SaveSlugAsync(new Product { Id = u.ProductId }, seName, 0);
                        }
                    }
                    catch (Exception ex)
                    {
                        _updateErrors++;
                        _sb.AppendLine($"Slug update failed for ProductId={u.ProductId}: {ex.Message}");
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Any exception from the loading or batching phases ends the run here. Rows already
            // written stay written, and the report below is still produced.
            _updateErrors++;
            _sb.AppendLine($"Critical error in UpdateProducts: {ex.Message}");
        }

        sw.Stop();
        // The summary is appended after any error lines, so errors come first in the returned
        // text.
        _sb.AppendLine("____________________________________________________");
        _sb.AppendLine($"Product updates took: {sw.Elapsed}.");
        _sb.AppendLine($"Total product UPDATE time: {TimeSpan.FromMilliseconds(_tProductUpdateMs)}.");
        _sb.AppendLine($"Total category map time:  {TimeSpan.FromMilliseconds(_tCategoryMapMs)}.");
        _sb.AppendLine($"Total units update time:  {TimeSpan.FromMilliseconds(_tUnitsMs)}.");
        _sb.AppendLine($"Product update errors:     {_updateErrors}.");

        return _sb.ToString();
    }

    /// <summary>
    /// Returns extenders keyed by ExternalID. Ids are queried in slices of 1000, so 2500 ids take
    /// three queries (1000, 1000 and 500). If two extenders share an ExternalID, the one read last
    /// replaces the other.
    /// </summary>
    private async Task<Dictionary<string, ProductExtender>> LoadExtendersByErpIdsAsync(IList<string> erpIds)
    {
        var result = new Dictionary<string, ProductExtender>(erpIds.Count);
        if (erpIds.Count == 0) return result;

        const int chunk = 1000;
        for (int i = 0; i < erpIds.Count; i += chunk)
        {
            var slice = erpIds.Skip(i).Take(chunk).Select(id => id.ToString()).ToList();

            var items = await _productExtenderRepository.GetAllAsync(q =>
                q.Where(e => !string.IsNullOrEmpty(e.ExternalID) && slice.Contains(e.ExternalID)));

            foreach (var e in items)
            {
                if (!string.IsNullOrEmpty(e.ExternalID))
                    result[e.ExternalID] = e;
            }
        }

        return result;
    }

    /// <summary>
    /// Loads products by id in slices of 1000 and keys them by Id. Ids with no product are missing
    /// from the result, and UpdateProducts reports them as not found.
    /// </summary>
    private async Task<Dictionary<int, Product>> LoadProductsByIdsAsync(IList<int> productIds)
    {
        var result = new Dictionary<int, Product>(productIds.Count);
        if (productIds.Count == 0) return result;

        const int chunk = 1000;
        for (int i = 0; i < productIds.Count; i += chunk)
        {
            var slice = productIds.Skip(i).Take(chunk).ToList();

            var items = await _productRepository.GetAllAsync(q =>
                q.Where(p => slice.Contains(p.Id)));

            foreach (var p in items)
                result[p.Id] = p;
        }

        return result;
    }
    /// <summary>
    /// Maps ERP category id to NOPCCategoryID, querying in slices of 1000. A repeated ERP id keeps
    /// the value read last, and the capacity is at least 16 even for short lists.
    /// </summary>
    private async Task<Dictionary<string, int>> LoadCategoryErpToNopIdMapAsync(IList<string> categoryErpIds)
    {
        var map = new Dictionary<string, int>(Math.Max(16, categoryErpIds.Count));
        if (categoryErpIds.Count == 0) return map;

        const int chunk = 1000;
        for (int i = 0; i < categoryErpIds.Count; i += chunk)
        {
            var slice = categoryErpIds.Skip(i).Take(chunk).ToList();

            var items = await _categoryExtenderRepository.GetAllAsync(q =>
                q.Where(ce => !string.IsNullOrEmpty(ce.ExternalERPID) && slice.Contains(ce.ExternalERPID)));

            foreach (var ce in items)
            {
                if (!string.IsNullOrEmpty(ce.ExternalERPID))
                    map[ce.ExternalERPID] = ce.NOPCCategoryID;
            }
        }

        return map;
    }

    /// <summary>
    /// Keeps at most one ProductCategory per product, so a product linked to several categories is
    /// seen through a single link. The slices split the product ids, so all rows for a product
    /// arrive in one query and grouping within a slice is complete.
    /// </summary>
    private async Task<Dictionary<int, ProductCategory>> LoadProductCategoryMapAsync(IList<int> productIds)
    {
        var map = new Dictionary<int, ProductCategory>(Math.Max(16, productIds.Count));
        if (productIds.Count == 0) return map;

        const int chunk = 1000;
        for (int i = 0; i < productIds.Count; i += chunk)
        {
            var slice = productIds.Skip(i).Take(chunk).ToList();

            var items = await _productCategoryRepository.GetAllAsync(q =>
                q.Where(pc => slice.Contains(pc.ProductId)));

            // If multiple rows exist per product, take the one with the highest Id
            foreach (var g in items.GroupBy(x => x.ProductId))
            {
                // For two links with Ids 4 and 9 on the same product, the link with Id 9 is kept.
                var winner = g.OrderByDescending(x => x.Id).First();
                map[g.Key] = winner;
            }
        }

        return map;
    }

    /// <summary>
    /// Opens one connection and reuses one parameterized command, changing only the parameter
    /// values for each row. There is no transaction: a failing row is logged and counted, and the
    /// rows before and after it are still written.
    /// </summary>
    private async Task ApplyProductUpdatesAsync(List<ProductUpdateRow> rows)
    {
        using var con = new SqlConnection(_connectionString);
        await con.OpenAsync();

        using var cmd = new SqlCommand(@"
UPDATE Product
SET Name = @Name,
    ManufacturerPartNumber = @Part,
    ShortDescription = @Desc
WHERE Id = @Id;", con);

        var pId = cmd.Parameters.Add("@Id", SqlDbType.Int);
        var pName = cmd.Parameters.Add("@Name", SqlDbType.NVarChar, 400);
        var pPart = cmd.Parameters.Add("@Part", SqlDbType.NVarChar, 100);
        // Size -1 means nvarchar(max) for the description. Name and part number are declared with
        // sizes 400 and 100.
        var pDesc = cmd.Parameters.Add("@Desc", SqlDbType.NVarChar, -1);

        foreach (var r in rows)
        {
            try
            {
                pId.Value = r.ProductId;
                // Nulls must be sent as DBNull.Value, because a parameter whose Value is null is
                // treated as not supplied rather than as SQL NULL.
                pName.Value = (object?)r.NewName ?? DBNull.Value;
                pPart.Value = (object?)r.NewPart ?? DBNull.Value;
                pDesc.Value = (object?)r.NewDesc ?? DBNull.Value;

                await cmd.ExecuteNonQueryAsync();
            }
            catch (Exception ex)
            {
                _updateErrors++;
                _sb.AppendLine($"Error updating Product (Id={r.ProductId}): {ex.Message}");
            }
        }
    }

    /// <summary>
    /// Turns the desired links into inserts and updates checked against currentMap. If product 7 is
    /// linked to category 3, a desired 5 updates the link and a desired 3 does nothing; if it has
    /// no link, a new one is inserted. Inserts run before updates, each row on its own, and
    /// failures are counted and logged.
    /// </summary>
    private async Task ApplyProductCategoryUpsertsAsync(
    List<CategoryUpsertRow> desired,
    Dictionary<int, ProductCategory> currentMap)
    {
        var toInsert = new List<ProductCategory>();
        var toUpdate = new List<ProductCategory>();

        foreach (var d in desired)
        {
            if (!currentMap.TryGetValue(d.ProductId, out var existing))
            {
                var newLink = new ProductCategory
                {
                    ProductId = d.ProductId,
                    CategoryId = d.CategoryId,
                    DisplayOrder = 1,
                    IsFeaturedProduct = false
                };

                toInsert.Add(newLink);

                // IMPORTANT: update the in-memory map so repeated ERP rows for the same NOP product don't insert again
                currentMap[d.ProductId] = newLink;
            }
            else if (existing.CategoryId != d.CategoryId)
            {
                // Changes the entity held in currentMap, so the caller's map shows the new
                // category. DisplayOrder and the featured flag are reset to the same values a new
                // link gets.
                existing.CategoryId = d.CategoryId;
                existing.DisplayOrder = 1;
                existing.IsFeaturedProduct = false;
                toUpdate.Add(existing);
            }
        }

        // NOP repository typically doesn't expose bulk insert/update, so do them and count errors properly.
        foreach (var pc in toInsert)
        {
            try
            {
                await _productCategoryRepository.InsertAsync(pc);
            }
            catch (Exception ex)
            {
                _updateErrors++;
                _sb.AppendLine($"Insert ProductCategory failed (PId={pc.ProductId}, CId={pc.CategoryId}): {ex.Message}");
            }
        }

        foreach (var pc in toUpdate)
        {
            try
            {
                await _productCategoryRepository.UpdateAsync(pc);
            }
            catch (Exception ex)
            {
                _updateErrors++;
                _sb.AppendLine($"Update ProductCategory failed (PId={pc.ProductId}, CId={pc.CategoryId}): {ex.Message}");
            }
        }
    }

    /// <summary>
    /// Pairs a product id with the unit DTOs to apply to it.
    /// </summary>
    private sealed class UnitsUpdateRow
    {
        public int ProductId { get; set; }
        public IEnumerable<UnitDTO> Units { get; set; } = Enumerable.Empty<UnitDTO>();
    }

    public async Task ProcessFilesByExternalID(ProductFileDTO productFiles)
    {
    }

    /// <summary>
    /// Matches each incoming image to the product's pictures by SEO filename, and by content when
    /// the name is ambiguous. When nothing matches, it inserts and links a new picture.
    /// UpdatedPictureIds holds the matched or new picture id for every DTO, in DTO order.
    /// </summary>
    private async Task<ImageProcessResult> ProcessImages(int productID, List<ImageDTO> imageDTOs)
    {
        var result = new ImageProcessResult();
        var updatedPictureIds = result.UpdatedPictureIds;

        // Get all current pictures for the product
        var currentProductPictures = (await _pictureService.GetPicturesByProductIdAsync(productID)).ToList();
        result.CurrentProductPictures = currentProductPictures;

        // For each image DTO, check if picture already exists, by filename
        var pictureHashes = new Dictionary<int, string>();
        foreach (var imagDTO in imageDTOs)
        {
            // Look for pictures with the same SeoFilename (case-insensitive)
            var dtoName = Path.GetFileNameWithoutExtension(imagDTO.FileName);
            // The extension is removed before comparing, and case is ignored, so "Valve.JPG"
            // matches a picture whose SeoFilename is "valve".
            var candidates = currentProductPictures
                .Where(p => string.Equals(p.SeoFilename, dtoName, StringComparison.OrdinalIgnoreCase))
                .ToList();
            Picture? chosen = null;

            // A single name match is reused without reading its binary, even if its content
            // differs.
            if (candidates.Count == 1)
            {
                // Only one with this name, done
                chosen = candidates[0];
            }
            else if (candidates.Count > 1)
            {
                // Multiple with same name, check hash
                var newHash = ComputeHash(imagDTO.FileImage);
                foreach (var c in candidates)
                {
                    // Hashes of stored pictures are cached by picture id for the whole call, so
                    // each binary is read at most once.
                    if (!pictureHashes.TryGetValue(c.Id, out var h))
                    {
                        var pictureBinary = await _pictureService.GetPictureBinaryByPictureIdAsync(c.Id);
                        // A picture with no binary gets an empty hash, which never equals a
                        // 64-character hex hash.
                        h = pictureBinary?.BinaryData != null ? ComputeHash(pictureBinary.BinaryData) : "";
                        pictureHashes[c.Id] = h;
                    }
                    if (h == newHash)
                    {
                        chosen = c;
                        break;
                    }
                }
            }

            // Reached when there is no name match, or when several pictures share the name but
            // none has the same hash. The picture list is the snapshot taken before any inserts,
            // so a later DTO in the same call cannot match a picture inserted for an earlier one.
            if (chosen is null)
            {
                // Not found, insert new
                var newPicture = await _pictureService.InsertPictureAsync(
                    imagDTO.FileImage,
                    ImageExtension.GetMimeTypeFromExtension(imagDTO.FileExtension),
                    Path.GetFileNameWithoutExtension(imagDTO.FileName));

                await _productPictureRepository.InsertAsync(new ProductPicture
                {
                    ProductId = productID,
                    PictureId = newPicture.Id,
                    DisplayOrder = 1
                });

                updatedPictureIds.Add(newPicture.Id);
            }
            else
            {
                // Found, add to updatedPictureIds (do nothing)
                updatedPictureIds.Add(chosen.Id);
            }
            chosen = null; // Reset chosen for next iteration
        }
        return result;
    }
    private sealed class ImageProcessResult
    {
        public List<int> UpdatedPictureIds { get; set; } = new List<int>();
        public List<Picture> CurrentProductPictures { get; set; } = new List<Picture>();
    }
    private sealed class AttachmentProcessResult
    {
        public List<int> NewAttachmentIds { get; set; } = new List<int>();
    }
    // hash computation helper
    private static string ComputeHash(byte[] data)
    {
        // SHA-256 gives 32 bytes, which BitConverter writes as dash-separated uppercase hex. The
        // dashes are removed and the text lowercased, so bytes AB 0F become "ab0f" and a full hash
        // is 64 characters.
        using var sha = SHA256.Create();
        var hash = sha.ComputeHash(data);
        return BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
    }
}
