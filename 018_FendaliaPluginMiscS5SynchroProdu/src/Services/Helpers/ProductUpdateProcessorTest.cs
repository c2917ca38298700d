/*
 * Synchronises nopCommerce products with ERP data in two separate flows. UpdateProducts takes a
 * batch of ERP product DTOs and bulk-loads four things: the extenders that map ERP IDs to
 * nopCommerce product IDs, the products, the ERP-to-nop category map and the current
 * product-category rows. It then builds work lists and applies them in stages: scalar fields
 * through direct SQL, category mappings through the repository, SEO slugs through the URL record
 * service and units through ProductUnitHelper. Failures are counted and written into a shared
 * StringBuilder, whose text plus timings is returned. ProcessFilesByExternalID reconciles a
 * product's pictures and attachments with incoming files by name and SHA-256 hash, creating new
 * ones and deleting leftovers.
 */
using Fendalia.Plugin.Misc.S5SynchroCategories.Domain;
using Fendalia.Plugin.Misc.S5SynchroCore.Services;
using Fendalia.Plugin.Misc.S5SynchroProduct.DTOs;
using Fendalia.Plugin.Misc.S5SynchroProduct.Domain;
using Fendalia.Plugin.Widgets.ProductAttachments.Domain;
using Fendalia.Plugin.Widgets.ProductAttachments.DTOs;
using Fendalia.Plugin.Widgets.ProductAttachments.Services;
using Microsoft.Extensions.Configuration;
using Microsoft.Data.SqlClient;
using Nop.Core.Caching;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Media;
using Nop.Data;
using Nop.Services.Logging;
using Nop.Services.Media;
using Nop.Services.Seo;
using Fendalia.Nop.Utils.Extensions;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace Fendalia.Plugin.Misc.S5SynchroProduct.Services.Helpers
{
    /// <summary>
    /// Holds per-instance state (the log builder, the error counter and the stage timers) that
    /// UpdateProducts and the apply methods all add to; nothing resets it, so repeated calls on one
    /// instance keep accumulating text, errors and times.
    /// </summary>
    public sealed class ProductUpdateProcessorTest
    {
        #region Fields

        private readonly IRepository<Product> _productRepository;
        private readonly IRepository<ProductExtender> _productExtenderRepository;

        private readonly IPictureService _pictureService;
        private readonly IRepository<ProductPicture> _productPictureRepository;
        private readonly IRepository<Picture> _pictureRepository;

        private readonly ICreateApiRequest _CreateApiRequest;

        private readonly IRepository<ProductAttachmentEntity>? _productAttachmentRepository;
        private readonly IRepository<ProductCategory> _productCategoryRepository;
        private readonly IRepository<Category> _categoryRepository;
        private readonly IRepository<CategoryExtender> _categoryExtenderRepository;

        private readonly IUrlRecordService _urlRecordService;
        private readonly ProductUnitHelper _productUnitHelper;
        private readonly ProductAttachmentService _productAttachmentService;
        private readonly ILogger _Logger;

        /// <summary>
        /// Shared log: each stage appends error lines here and UpdateProducts appends the summary
        /// and returns the whole text.
        /// </summary>
        private readonly StringBuilder _sb = new();
        /// <summary>
        /// Used only by ApplyProductUpdatesAsync, which opens its own SqlConnection rather than
        /// going through a repository.
        /// </summary>
        private readonly string _connectionString;

        /// <summary>
        /// Running error count; besides the local increments it is passed to ProductUnitHelper, and
        /// that helper's return value replaces it.
        /// </summary>
        private int _updateErrors = 0;

        /// <summary>
        /// Accumulated milliseconds for the scalar, category and units stages, added to by each
        /// UpdateProducts call and printed as TimeSpans in the summary.
        /// </summary>
        private long _tProductUpdateMs;
        private long _tCategoryMapMs;
        private long _tUnitsMs;

        #endregion Fields

        #region ctor

        public ProductUpdateProcessorTest(
            IRepository<Product> productRepository,
            IRepository<ProductExtender> productExtender,
            IConfiguration configuration,
            ICreateApiRequest createApiRequest,
            IPictureService pictureService,
            IRepository<Picture> pictureRepository,
            IRepository<ProductAttachmentEntity> productAttachmentRepository,
            IRepository<ProductCategory> productCategoryRepository,
            IRepository<Category> categoryRepository,
            IRepository<CategoryExtender> categoryExtenderRepository,
            IUrlRecordService urlRecordService,
            ProductUnitHelper productUnitHelper,
            ProductAttachmentService productAttachmentService,
            IRepository<ProductPicture> productPictureRepository,
            ILogger logger)
        {
            _productRepository = productRepository;
            _productExtenderRepository = productExtender;

            // Reads the connection string named "ConnectionString"; the null-forgiving operator
            // means a missing entry is not caught here and would only show when the SQL update
            // opens the connection.
            _connectionString = configuration.GetConnectionString("ConnectionString")!;

            _pictureService = pictureService;
            _pictureRepository = pictureRepository;
            _productPictureRepository = productPictureRepository;

            _productAttachmentRepository = productAttachmentRepository;
            _productCategoryRepository = productCategoryRepository;
            _categoryRepository = categoryRepository;
            _categoryExtenderRepository = categoryExtenderRepository;

            _urlRecordService = urlRecordService;
            _productUnitHelper = productUnitHelper;
            _productAttachmentService = productAttachmentService;

            _CreateApiRequest = createApiRequest;
            _Logger = logger;
        }

        #endregion ctor

        // ------------------------------------------------------------
        // Public entry: UpdateProducts with new logic (ERP list path)
        // ------------------------------------------------------------
        public async Task<string> UpdateProducts(IEnumerable<ProductDTO> productDTOs)
        {
            var swAll = Stopwatch.StartNew();
            // A null input becomes an empty list, so both null and empty return the early message
            // below without touching the database.
            var dtoList = (productDTOs?.ToList()) ?? new List<ProductDTO>(0);
            if (dtoList.Count == 0)
                return "No products to update.";

            // The early returns inside this block skip the timing summary, so their messages
            // replace the accumulated log text rather than being appended to it.
            try
            {
                // 1) Load ProductExtenders for given ERP IDs (bulk) and take mapped NOPC Product IDs
                var erpIds = dtoList.Select(d => d.ExternalERPID).Distinct().ToList();
                // Keys of the returned dictionary are ExternalERPID strings, which is why the DTO
                // lookup below is also keyed with ToString().
                var extenders = await LoadExtendersByErpIdsAsync(erpIds);

                if (extenders.Count == 0)
                    return "No matching ProductExtenders found for provided ERP IDs.";

                // Extenders with a non-positive NOPCProductID are left out of the product load,
                // but they are still iterated below, where their missing product is logged as an
                // error.
                var productIds = extenders.Values
                    .Where(e => e.NOPCProductID > 0)
                    .Select(e => e.NOPCProductID)
                    .Distinct()
                    .ToList();

                // 2) Load products by ID (bulk)
                var productMap = await LoadProductsByIdsAsync(productIds);
                // When extenders exist but none of their products load, the run stops here;
                // products that do load are processed even if some others are missing.
                if (productMap.Count == 0)
                    return "No mapped nopCommerce Products found for the given ProductExtenders.";

                // 3) Build DTO lookup by ERP ID
                var dtoByErp = dtoList.GroupBy(d => d.ExternalERPID.ToString()).ToDictionary(g => g.Key, g => g.Last());

                // 4) Prepare category working sets
                var categoryErpIds = dtoList
                    .SelectMany(d => d.Categories?.Select(c => c.CategoryId.ToString()) ?? Enumerable.Empty<string>())
                    .Distinct()
                    .ToList();

                // Both maps are loaded once up front so the loop below only does dictionary
                // lookups; prodCatMap keeps only the newest mapping row per product.
                var categoryErpToNopId = await LoadCategoryErpToNopIdMapAsync(categoryErpIds);
                var prodCatMap = await LoadProductCategoryMapAsync(productIds);

                // 5) Collect work sets
                var toUpdateScalars = new List<ProductUpdateRow>(productIds.Count);
                // These lists are filled in the loop and applied afterwards in fixed order:
                // scalars, categories, slugs, then units.
                var toUpdateCategories = new List<CategoryUpsertRow>(productIds.Count);
                var toUpdateSlugFor = new List<SlugUpdateRow>(productIds.Count);
                var toUpdateUnits = new List<UnitsUpdateRow>(productIds.Count);

                // Iteration is over extenders, not DTOs, so a DTO whose ERP ID has no extender is
                // ignored without being logged.
                foreach (var kvp in extenders)
                {
                    var erpId = kvp.Key;
                    var extender = kvp.Value;

                    if (!dtoByErp.TryGetValue(erpId, out var dto))
                        continue;

                    var productId = extender.NOPCProductID;

                    // A missing product counts as an error, including extenders whose
                    // NOPCProductID was 0 or negative and so was never loaded.
                    if (!productMap.TryGetValue(productId, out var product))
                    {
                        _updateErrors++;
                        _sb.AppendLine($"Product not found: ProductId={productId}, ExtenderId={extender.Id}");
                        continue;
                    }

                    // A null DTO name is treated as an empty string; a product named "X" with a
                    // null incoming name is therefore marked changed and written as "".
                    var newName = dto.Name ?? "";
                    var newPart = dto.PartNumber;
                    var newDesc = dto.Description;

                    var nameChanged = !string.Equals(product.Name ?? "", newName, StringComparison.Ordinal);
                    // Nulls and empty strings compare equal here, so a stored null part number
                    // against an incoming "" is not a change; when a change is found, the row
                    // carries the raw DTO values, so null part or description is written as SQL
                    // NULL.
                    var partChanged = !string.Equals(product.ManufacturerPartNumber ?? "", newPart ?? "", StringComparison.Ordinal);
                    var descChanged = !string.Equals(product.ShortDescription ?? "", newDesc ?? "", StringComparison.Ordinal);

                    if (nameChanged || partChanged || descChanged)
                    {
                        toUpdateScalars.Add(new ProductUpdateRow
                        {
                            ProductId = productId,
                            NewName = newName,
                            NewPart = newPart,
                            NewDesc = newDesc
                        });

                        // Only a name change triggers a new slug; part number or description
                        // changes update the row alone.
                        if (nameChanged)
                        {
                            toUpdateSlugFor.Add(new SlugUpdateRow
                            {
                                ProductId = productId,
                                NewName = newName
                            });
                        }
                    }

                    // Only the newest existing mapping is compared; a product with older extra
                    // category rows still counts as up to date when the newest one matches.
                    var desiredCategoryId = ResolveDesiredCategory(dto, categoryErpToNopId);
                    if (desiredCategoryId.HasValue)
                    {
                        if (!prodCatMap.TryGetValue(productId, out var existingPC) ||
                            existingPC.CategoryId != desiredCategoryId.Value)
                        {
                            toUpdateCategories.Add(new CategoryUpsertRow
                            {
                                ProductId = productId,
                                CategoryId = desiredCategoryId.Value
                            });
                        }
                    }

                    // A null or empty unit list leaves the product's units untouched rather than
                    // clearing them.
                    if (dto.Units != null && dto.Units.Any())
                    {
                        toUpdateUnits.Add(new UnitsUpdateRow
                        {
                            ProductId = productId,
                            Units = dto.Units
                        });
                    }
                }

                // 6) Apply product scalars in bulk
                if (toUpdateScalars.Count > 0)
                {
                    var sw = Stopwatch.StartNew();
                    // Rows are executed one by one inside this call; a failing row is logged and
                    // the rest continue.
                    await ApplyProductUpdatesAsync(toUpdateScalars);
                    sw.Stop();
                    _tProductUpdateMs += sw.ElapsedMilliseconds;
                }

                // 7) Apply category map (insert/update ProductCategory/ProductCategoryMapping)
                if (toUpdateCategories.Count > 0)
                {
                    var sw = Stopwatch.StartNew();
                    // prodCatMap is passed so the upsert can decide between insert and update, and
                    // it is modified by that method.
                    await ApplyProductCategoryUpsertsAsync(toUpdateCategories, prodCatMap);
                    sw.Stop();
                    _tCategoryMapMs += sw.ElapsedMilliseconds;
                }

                // 8) SEO slugs (best-effort)
                if (toUpdateSlugFor.Count > 0)
                {
                    foreach (var row in toUpdateSlugFor)
                    {
                        try
                        {
                            // A whitespace-only name, such as the "" produced from a null DTO
                            // name, gets no slug.
                            if (!string.IsNullOrWhiteSpace(row.NewName))
                            {
                                // Converts the new name to a search-engine name, validates it
                                // against existing URL records for this product ID, then saves it
                                // with language ID 0; a bare Product carrying only the ID is
                                // enough for these calls.
                                var se = await _urlRecordService.GetSeNameAsync(row.NewName!, true, true);
                                se = await _urlRecordService.ValidateSeNameAsync(new Product { Id = row.ProductId }, se, row.NewName!, true);
                                await _urlRecordService.SaveSlugAsync(new Product { Id = row.ProductId }, se, 0);
                            }
                        }
                        catch (Exception exSlug)
                        {
                            _updateErrors++;
                            _sb.AppendLine($"Slug update failed for ProductId={row.ProductId}: {exSlug.Message}");
                        }
                    }
                }

                // 9) Units via ProductUnitHelper
                if (toUpdateUnits.Count > 0)
                {
                    var sw = Stopwatch.StartNew();
                    foreach (var row in toUpdateUnits)
                    {
                        try
                        {
                            // The helper receives the log builder and current error count and
                            // returns the updated count, so this assignment keeps its increments;
                            // an exception instead adds one error here.
                            _updateErrors = await _productUnitHelper.SetOrUpdateProductUnitsAsync(row.ProductId, row.Units, _sb, _updateErrors);
                        }
                        catch (Exception exU)
                        {
                            _updateErrors++;
                            _sb.AppendLine($"Units update failed for ProductId={row.ProductId}: {exU.Message}");
                        }
                    }
                    sw.Stop();
                    _tUnitsMs += sw.ElapsedMilliseconds;
                }
            }
            catch (Exception ex)
            {
                // Any exception not caught by a stage ends the remaining stages; changes already
                // written by earlier stages stay in the database.
                _updateErrors++;
                _sb.AppendLine($"Critical error in UpdateProducts: {ex.Message}");
            }

            swAll.Stop();
            _sb.AppendLine("____________________________________________________");
            _sb.AppendLine($"Product updates took: {swAll.Elapsed}.");
            _sb.AppendLine($"Total product UPDATE time: {TimeSpan.FromMilliseconds(_tProductUpdateMs)}.");
            _sb.AppendLine($"Total category map time:  {TimeSpan.FromMilliseconds(_tCategoryMapMs)}.");
            _sb.AppendLine($"Total units update time:  {TimeSpan.FromMilliseconds(_tUnitsMs)}.");
            _sb.AppendLine($"Product update errors:     {_updateErrors}.");

            return _sb.ToString();
        }

        // ------------------------------------------------------------
        // Loaders (no N+1)
        // ------------------------------------------------------------
        private async Task<Dictionary<string, ProductExtender>> LoadExtendersByErpIdsAsync(IList<string> erpIds)
        {
            // Builds ERP ID to extender, querying in slices of 1000 IDs so the IN list stays
            // bounded: 2500 IDs give three queries of 1000, 1000 and 500.
            var result = new Dictionary<string, ProductExtender>(erpIds.Count);
            if (erpIds.Count == 0) return result;

            const int batchSize = 1000;

            for (var i = 0; i < erpIds.Count; i += batchSize)
            {
                var slice = erpIds.Skip(i).Take(batchSize).Select(id => id.ToString()).ToList();

                // includeDeleted is true and no cache key is used, so soft-deleted extenders are
                // included and results always come from the database.
                var query = await _productExtenderRepository.GetAllAsync(q =>
                    q.Where(e => !string.IsNullOrEmpty(e.ExternalERPID) && slice.Contains(e.ExternalERPID)),
                    getCacheKey: null,
                    includeDeleted: true);

                foreach (var e in query)
                {
                    // If several extenders share an ERP ID, the one enumerated last overwrites the
                    // others.
                    if (!string.IsNullOrEmpty(e.ExternalERPID))
                        result[e.ExternalERPID] = e;
                }
            }

            return result;
        }

        /// <summary>
        /// Same 1000-ID slicing as the extender loader; products not found are simply absent from
        /// the dictionary, which the caller treats as "Product not found".
        /// </summary>
        private async Task<Dictionary<int, Product>> LoadProductsByIdsAsync(IList<int> productIds)
        {
            var result = new Dictionary<int, Product>(productIds.Count);
            if (productIds.Count == 0) return result;

            const int batchSize = 1000;

            for (var i = 0; i < productIds.Count; i += batchSize)
            {
                var slice = productIds.Skip(i).Take(batchSize).ToList();

                var query = await _productRepository.GetAllAsync(q =>
                    q.Where(p => slice.Contains(p.Id)),
                    getCacheKey: null,
                    includeDeleted: true);

                foreach (var p in query)
                {
                    result[p.Id] = p;
                }
            }

            return result;
        }

        /// <summary>
        /// Builds category ERP ID to NOPCCategoryID; ERP IDs with no extender are absent and so are
        /// ignored by ResolveDesiredCategory.
        /// </summary>
        private async Task<Dictionary<string, int>> LoadCategoryErpToNopIdMapAsync(IList<string> categoryErpIds)
        {
            var result = new Dictionary<string, int>(Math.Max(16, categoryErpIds.Count));
            if (categoryErpIds.Count == 0) return result;

            const int batchSize = 1000;

            for (var i = 0; i < categoryErpIds.Count; i += batchSize)
            {
                var slice = categoryErpIds.Skip(i).Take(batchSize).ToList();

                var maps = await _categoryExtenderRepository.GetAllAsync(q =>
                    q.Where(ce => !string.IsNullOrEmpty(ce.ExternalERPID) && slice.Contains(ce.ExternalERPID)),getCacheKey: null,includeDeleted: true);

                foreach (var m in maps)
                {
                    if (!string.IsNullOrEmpty(m.ExternalERPID))
                        result[m.ExternalERPID] = m.NOPCCategoryID;
                }
            }

            return result;
        }

        /// <summary>
        /// Returns one ProductCategory per product, picking the row with the highest Id when a
        /// product has several; for rows with Ids 3 and 8, row 8 is kept.
        /// </summary>
        private async Task<Dictionary<int, ProductCategory>> LoadProductCategoryMapAsync(IList<int> productIds)
        {
            var result = new Dictionary<int, ProductCategory>(Math.Max(16, productIds.Count));
            if (productIds.Count == 0) return result;

            const int batchSize = 1000;

            for (var i = 0; i < productIds.Count; i += batchSize)
            {
                var slice = productIds.Skip(i).Take(batchSize).ToList();

                var mapped = await _productCategoryRepository.GetAllAsync(q =>
                    q.Where(pc => slice.Contains(pc.ProductId)),
                    getCacheKey: null,
                    includeDeleted: true);

                foreach (var grp in mapped.GroupBy(pc => pc.ProductId))
                {
                    var one = grp.OrderByDescending(r => r.Id).First(); // prefer most recent
                    result[one.ProductId] = one;
                }
            }

            return result;
        }

        // ------------------------------------------------------------
        // Resolve desired category from DTO
        // ------------------------------------------------------------
        private static int? ResolveDesiredCategory(ProductDTO dto, Dictionary<string, int> erpToNopCategory)
        {
            // Returns null when no listed category maps to a nop category, and the caller then
            // leaves the product's category as it is.
            if (dto.Categories == null) return null;

            int? found = null;
            foreach (var c in dto.Categories)
            {
                // Categories are tried in DTO order and a later mapped one overwrites an earlier:
                // for categories 5, 7, 9 where only 5→12 and 9→30 are mapped, the result is 30.
                if (erpToNopCategory.TryGetValue(c.CategoryId.ToString(), out var nopId))
                    found = nopId; // last mapped wins
            }
            return found;
        }

        // ------------------------------------------------------------
        // Apply: product scalars (explicit parameters)
        // ------------------------------------------------------------
        private async Task ApplyProductUpdatesAsync(List<ProductUpdateRow> rows)
        {
            // Writes name, part number and short description directly with one parameterised
            // command reused for every row, only the parameter values changing between executions.
            using var con = new SqlConnection(_connectionString);
            await con.OpenAsync();

            const string sql = @"
UPDATE Product
SET Name = @Name,
    ManufacturerPartNumber = @Part,
    ShortDescription = @Desc
WHERE Id = @Id;";

            using var cmd = new SqlCommand(sql, con);
            var pId = cmd.Parameters.Add("@Id", System.Data.SqlDbType.Int);
            var pName = cmd.Parameters.Add("@Name", System.Data.SqlDbType.NVarChar, 400);
            var pPart = cmd.Parameters.Add("@Part", System.Data.SqlDbType.NVarChar, 100);
            // Size -1 declares an nvarchar(max) parameter for the description.
            var pDesc = cmd.Parameters.Add("@Desc", System.Data.SqlDbType.NVarChar, -1);

            // No explicit transaction; each execution is atomic.
            foreach (var r in rows)
            {
                try
                {
                    pId.Value = r.ProductId;
                    // Null values are sent as DBNull so the column is set to SQL NULL.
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

        // ------------------------------------------------------------
        // Apply: category map (use repositories to respect NOP conventions)
        // ------------------------------------------------------------
        private async Task ApplyProductCategoryUpsertsAsync(List<CategoryUpsertRow> desired, Dictionary<int, ProductCategory> currentMap)
        {
            // Splits desired mappings into new rows and changed rows before writing, then inserts
            // all new rows before updating existing ones.
            var toInsert = new List<ProductCategory>();
            var toUpdate = new List<ProductCategory>();

            foreach (var d in desired)
            {
                if (!currentMap.TryGetValue(d.ProductId, out var existing))
                {
                    // New mappings always get DisplayOrder 1 and are not featured.
                    var entity = new ProductCategory
                    {
                        ProductId = d.ProductId,
                        CategoryId = d.CategoryId,
                        DisplayOrder = 1,
                        IsFeaturedProduct = false
                    };
                    toInsert.Add(entity);

                    // reflect localer state to prevent duplicates within same run
                    currentMap[d.ProductId] = entity;
                }
                else if (existing.CategoryId != d.CategoryId)
                {
                    // The existing entity from the map is modified in place, so the caller's
                    // dictionary already holds the new category before the database update runs.
                    existing.CategoryId = d.CategoryId;
                    existing.DisplayOrder = 1;
                    existing.IsFeaturedProduct = false;
                    toUpdate.Add(existing);
                }
            }

            foreach (var pc in toInsert)
            {
                try
                {
                    // Each insert and update is a separate repository call; a failure is logged
                    // for that row and the loop continues.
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

        //*-----------------------------------------*//
        // UPDATE PRODUCT IMAGES OR DOCUMENTS CODE FROM S5ProductPlugin
        //*-----------------------------------------*//
        public async Task ProcessFilesByExternalID(ProductFileDTO productFiles)
        {
            // Every extender with the given ERP ID is processed, so a single file DTO can update
            // several products.
            foreach (var extenderKP in await _productExtenderRepository.GetAllAsync(q => q.Where(e => e.ExternalERPID.Equals(productFiles.ExternalERPID.ToString(), StringComparison.InvariantCultureIgnoreCase))))
            {
                //Process S5 Product images                
                var imageResult = await ProcessImages(extenderKP.NOPCProductID, productFiles.ProductImages.ToList());
                var updatedPictureIds = imageResult.UpdatedPictureIds;
                var currentProductPictures = imageResult.CurrentProductPictures;
                // Pictures on the product that no incoming image matched are deleted.
                var filteredProductPictures = currentProductPictures.Where(pp => !updatedPictureIds.Contains(pp.Id)).ToList();

                foreach (var picture in filteredProductPictures)
                {
                    await _pictureService.DeletePictureAsync(picture);
                }

                //Process S5 Product attachments                
                var attachmentResult = await ProcessAttachments(extenderKP.NOPCProductID, productFiles.ProductFiles.ToList());
                var newAttachmentIds = attachmentResult.NewAttachmentIds;
                var currentAttachments = attachmentResult.CurrentAttachments;
                // Besides needing an ExternalID other than the all-zero GUID (documents added by hand),
                // only attachments that were not kept or created in this pass can be deleted.
                var filteredProductAttachments = currentAttachments.Where(a => !newAttachmentIds.Contains(a.Id) && !string.IsNullOrEmpty(a.ExternalID) && !a.ExternalID.Equals(System.Guid.Empty.ToString(), StringComparison.InvariantCultureIgnoreCase)).ToList();

                foreach (var attachment in filteredProductAttachments)
                {
                    await _productAttachmentService.DeleteProductAttachmentAsync(attachment.Id);
                }
            }
        }

        /// <summary>
        /// Matches each incoming image to an existing picture by SEO filename (the file name
        /// without extension, so "front.jpg" matches "front"), falling back to SHA-256 content
        /// comparison when several share that name.
        /// </summary>
        private async Task<ImageProcessResult> ProcessImages(int productID, List<ImageDTO> imageDTOs)
        {
            var result = new ImageProcessResult();
            var updatedPictureIds = result.UpdatedPictureIds;
            var currentProductPictures = (await _pictureService.GetPicturesByProductIdAsync(productID)).ToList();
            result.CurrentProductPictures = currentProductPictures;
            var pictureHashes = new Dictionary<int, string>();

            foreach (var imagDTO in imageDTOs)
            {
                var dtoName = Path.GetFileNameWithoutExtension(imagDTO.FileName);
                var existingPictures = currentProductPictures.Where(p => string.Equals(p.SeoFilename, dtoName, StringComparison.OrdinalIgnoreCase)).ToList();
                Picture? chosen = null;

                // A single name match is reused without comparing content, so a changed image
                // under the same file name is not replaced.
                if (existingPictures.Count == 1)
                {
                    chosen = existingPictures[0];
                }
                else if (existingPictures.Count > 1)
                {
                    var newHash = ComputeHash(imagDTO.FileImage);

                    foreach (var existing in existingPictures)
                    {
                        // Hashes of stored pictures are cached by picture ID, so each binary is
                        // loaded and hashed at most once per call even when several incoming
                        // images share a name.
                        if (!pictureHashes.TryGetValue(existing.Id, out string? hash))
                        {
                            var pic = await _pictureService.GetPictureBinaryByPictureIdAsync(existing.Id);
                            // A picture with no binary gets an empty hash, which never equals a
                            // 64-character SHA-256 string, so it is never chosen.
                            hash = pic?.BinaryData != null ? ComputeHash(pic.BinaryData) : "";
                            pictureHashes[existing.Id] = hash;
                        }

                        if (hash == newHash)
                        {
                            chosen = existing;
                            break;
                        }
                    }
                }

                if (chosen == null)
                {
                    // No match creates a new picture with the DTO file name as SEO filename and a
                    // MIME type derived from the extension, then links it to the product with
                    // display order 1.
                    var newPicture = await _pictureService.InsertPictureAsync(imagDTO.FileImage, imagDTO.FileExtension.GetMimeTypeFromExtension(), dtoName, null, null, true, true);

                    await _productPictureRepository.InsertAsync(new ProductPicture
                    {
                        ProductId = productID,
                        PictureId = newPicture.Id,
                        DisplayOrder = 1
                    });

                    updatedPictureIds.Add(newPicture.Id);

                }
                else updatedPictureIds.Add(chosen.Id);

                chosen = null;
            }

            return result;
        }

        /// <summary>
        /// Reconciles documents by file name, compared case-insensitively; only DTOs passing the
        /// service's extension filter are considered, so filtered-out files neither create nor keep
        /// attachments.
        /// </summary>
        private async Task<AttachmentProcessResult> ProcessAttachments(int productID, List<ProductDocumentDTO> nonFilteredAttachmentDTOs)
        {
            var result = new AttachmentProcessResult();

            var currentAttachments = ((await _productAttachmentService.GetProductAttachmentsByProductIdAsync(productID))).ToList();            
            var newAttachmentIds = result.NewAttachmentIds;

            var filteredAttachmentDTOs = _productAttachmentService.FilterAttachmentsByExtension(nonFilteredAttachmentDTOs);
            result.CurrentAttachments = currentAttachments;

            foreach (var dto in filteredAttachmentDTOs)
            {
                // If several existing attachments share the file name, only the first is compared
                // and kept or replaced.
                var existing = currentAttachments.FirstOrDefault(p => string.Equals(p.FileName, dto.FileName, StringComparison.OrdinalIgnoreCase));

                if (existing == null)
                {
                    // create
                    var attachmentID = await SaveAttachmentAsync(dto, productID);
                    newAttachmentIds.Add(attachmentID);
                }
                else
                {
                    // Content is compared by SHA-256 of the stored and incoming bytes; equal
                    // hashes keep the existing attachment ID.
                    var currentHash = ComputeHash(existing.BinaryData);
                    var newHash = ComputeHash(dto.FileImage);

                    if (!string.Equals(currentHash, newHash, StringComparison.Ordinal))
                    {
                        // content differs → delete old → add new
                        await _productAttachmentService.DeleteProductAttachmentAsync(existing.Id);
                        var attachmentID = await SaveAttachmentAsync(dto, productID);
                        newAttachmentIds.Add(attachmentID);
                    }
                    else
                    {
                        // unchanged
                        newAttachmentIds.Add(existing.Id);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Saves one attachment at the next display order the service reports for the product, and
        /// returns the new attachment ID.
        /// </summary>
        private async Task<int> SaveAttachmentAsync(ProductDocumentDTO attachmentDTO, int productID)
        {
            int displayOrder = await _productAttachmentService.GetNewNextDisplayOrder(productID);

            return await _productAttachmentService.SaveProductAttachmentAsync(
                    productID,
                    attachmentDTO.ExternalID.HasValue ? attachmentDTO.ExternalID.Value.ToString() : "",
                    attachmentDTO.FileName,
                    attachmentDTO.FileImage,
                    attachmentDTO.FileExtension,
                    displayOrder,
                    attachmentDTO.Description,
                    null
                );
        }

        /// <summary>
        /// Returns SHA-256 as lowercase hex without separators, always 64 characters for the
        /// 32-byte digest; equality of these strings is how images and attachments are judged
        /// unchanged.
        /// </summary>
        private static string ComputeHash(byte[] data)
        {
            using var sha = SHA256.Create();
            return BitConverter.ToString(sha.ComputeHash(data)).Replace("-", "").ToLowerInvariant();
        }

        // Work sets

        #region Classes

        private sealed class ProductUpdateRow
        {
            /// <summary>
            /// One scalar update; NewName is never null, while null part number or description is
            /// written as SQL NULL.
            /// </summary>
            public int ProductId { get; set; }
            public string NewName { get; set; } = "";
            public string? NewPart { get; set; }
            public string? NewDesc { get; set; }
        }

        private sealed class CategoryUpsertRow
        {
            /// <summary>
            /// Target category for one product, applied as an insert when the product has no
            /// mapping, otherwise as an update of its newest mapping.
            /// </summary>
            public int ProductId { get; set; }
            public int CategoryId { get; set; }
        }

        private sealed class SlugUpdateRow
        {
            /// <summary>
            /// Product whose name changed and therefore needs a new slug.
            /// </summary>
            public int ProductId { get; set; }
            public string NewName { get; set; } = "";
        }

        private sealed class UnitsUpdateRow
        {
            /// <summary>
            /// Incoming units handed unchanged to ProductUnitHelper.
            /// </summary>
            public int ProductId { get; set; }
            public IEnumerable<UnitDTO> Units { get; set; } = Enumerable.Empty<UnitDTO>();
        }

        private sealed class ImageProcessResult
        {
            /// <summary>
            /// The lists are filled through references taken in ProcessImages, so the caller sees
            /// the kept or created IDs and the pictures loaded before any were added.
            /// </summary>
            public List<int> UpdatedPictureIds { get; set; } = new();
            public List<Picture> CurrentProductPictures { get; set; } = new();
        }

        private sealed class AttachmentProcessResult
        {
            /// <summary>
            /// Same pattern for attachments: IDs kept or created in this pass, and the attachments
            /// loaded at its start.
            /// </summary>
            public List<int> NewAttachmentIds { get; set; } = new();
            public List<ProductAttachmentEntity> CurrentAttachments { get; set; } = new();
        }

        #endregion Classes
    }
}
