/*
 * Applies ERP product data to existing nopCommerce products and keeps their pictures and
 * attachments in step with the ERP files. UpdateProduct drives the product path: a raw SQL update
 * of the Product row, category mapping resolved through the category extender table, unit updates
 * through ProductUnitHelper, and finally a slug refresh. ProcessFilesByExternalID drives the file
 * path for every extender carrying a given ERP id. ProcessImages and ProcessAttachments reuse or
 * insert files and report which ids survive, and the caller deletes the rest. Failures are
 * reported into one shared StringBuilder log and error counter, and timing fields add up
 * milliseconds across calls, so one instance gathers results for a whole run.
 */
using System.Data.SqlTypes;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;
using Fendalia.Plugin.Misc.S5SynchroCategories.Domain;
using Fendalia.Plugin.Misc.S5SynchroCore.Api.DTOs;
using Fendalia.Plugin.Misc.S5SynchroCore.Services;
using Fendalia.Plugin.Misc.S5SynchroProduct.Domain;
using Fendalia.Plugin.Misc.S5SynchroProduct.DTOs;
using Fendalia.Plugin.Widgets.ProductAttachments.Domain;
using Fendalia.Plugin.Widgets.ProductAttachments.DTOs;
using Fendalia.Plugin.Widgets.ProductAttachments.Services;
using Fendalia.Nop.Utils.Extensions;
using Microsoft.Extensions.Configuration;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Media;
using Nop.Services.Logging;
using Nop.Data;

namespace Fendalia.Plugin.Misc.S5SynchroProduct.Services.Helpers;

/// <summary>
/// Holds per-run state (log, error count, timings), so an instance is meant to be reused across
/// many products and then read or discarded as a whole.
/// </summary>
public sealed class ProductUpdateProcessor
{
    private readonly IRepository<Product> _productRepository;
    private readonly IRepository<ProductExtender> _ProductExtender;
    private readonly Nop.Services.Media.IPictureService _pictureService;
    private readonly IRepository<ProductPicture> _productPictureRepository;
    private readonly IRepository<Picture> _pictureRepository;
    private readonly IRepository<ProductAttachmentEntity> _productAttachmentRepository;
    private readonly IRepository<ProductCategory> _productCategoryRepository;
    private readonly IRepository<CategoryExtender> _segmentExtenderRepository;
    private readonly IRepository<Category> _categoryRepository;
    private readonly Nop.Services.Seo.IUrlRecordService _urlRecordService;
    private readonly ICreateApiRequest _CreateApiRequest;
    private readonly ProductUnitHelper _productUnitHelper;
    private readonly ProductAttachmentService _productAttachmentService;
    /// <summary>
    /// Shared log that every step appends to, including ProductUnitHelper, which receives this same
    /// builder.
    /// </summary>
    private StringBuilder _stringBuilder;
    private readonly ILogger _Logger;
    private string _ConnectionString;

    /// <summary>
    /// Counts failed steps across all calls; UpdateProductUnitsAsync replaces it with the value the
    /// unit helper returns.
    /// </summary>
    private int _updateErrors = 0;

    /// <summary>
    /// Timing totals are summed Stopwatch milliseconds across every processed product, not per
    /// product.
    /// </summary>
    private long _totalImageProcessingTime;
    private long _totalAttachmentProcessingTime;
    private long _totalCategoryMappingTime;

    private long _totalProductUpdateProcessingTime;
    private long _totalProductExtenderUpdateProcessingTime;

    private int _totalImagesInserted = 0;
    private int _totalImagesDeleted = 0;

    private long _totalProductUnitsUpdateProcessingTime;

    private int _iterations;
    /// <summary>
    /// Per-image duration lists: _comparisonDurations gets one entry per incoming image,
    /// _saveDurations one per newly inserted picture.
    /// </summary>
    private List<long> _apiCallDurations = new List<long>();
    private List<long> _comparisonDurations = new List<long>();
    private List<long> _saveDurations = new List<long>();

    public ProductUpdateProcessor(IRepository<Product> productRepository, IRepository<ProductExtender> productExtender,
        IConfiguration configuration, ICreateApiRequest createApiRequest, Nop.Services.Media.IPictureService pictureService,
        IRepository<Picture> pictureRepository, IRepository<ProductAttachmentEntity> productAttachmentRepository,
        IRepository<ProductCategory> productCategoryRepository, IRepository<Category> categoryRepository,
        IRepository<CategoryExtender> segmentExtenderRepository, Nop.Services.Seo.IUrlRecordService urlRecordService,
        ProductUnitHelper productUnitHelper, ProductAttachmentService productAttachmentService, IRepository<ProductPicture> productPictureRepository,
        ILogger logger)
    {
        this._productRepository = productRepository;
        this._ProductExtender = productExtender;
        // Read once from the "ConnectionString" entry; the raw SQL updates open their own
        // connections with it instead of going through the repositories.
        this._ConnectionString = configuration.GetConnectionString("ConnectionString");
        this._pictureService = pictureService;
        this._pictureRepository = pictureRepository;
        this._productPictureRepository = productPictureRepository;
        this._productAttachmentRepository = productAttachmentRepository;
        this._productCategoryRepository = productCategoryRepository;
        this._categoryRepository = categoryRepository;
        this._segmentExtenderRepository = segmentExtenderRepository;
        this._urlRecordService = urlRecordService;
        this._productUnitHelper = productUnitHelper;
        this._productAttachmentService = productAttachmentService;
        this._CreateApiRequest = createApiRequest;
        this._stringBuilder = new StringBuilder();
        this._Logger = logger;
    }

    /// <summary>
    /// A null product is only counted and logged; otherwise the steps run in order: SQL row update,
    /// category mapping, units, slug.
    /// </summary>
    public async Task UpdateProduct(ProductExtender extender, ProductDTO dto, Product product)
    {
        if (product != null)
        {
            Stopwatch stopwatch;

            // Only the SQL row update is guarded by a non-zero id; the category and unit steps
            // below run with whatever NOPCProductID holds.
            if (extender.NOPCProductID != 0)
            {
                stopwatch = Stopwatch.StartNew();
                await UpdateNopCommerceProductAsync(extender.NOPCProductID, dto);

                stopwatch.Stop();
                _totalProductUpdateProcessingTime += stopwatch.ElapsedMilliseconds;
            }

            // Each DTO category is resolved on its own. Since UpdateProductCategoryAsync rewrites
            // the first mapping it finds, a product with a single mapping ends up on the last
            // category that resolves.
            if (dto.Categories.Any())
            {
                stopwatch = Stopwatch.StartNew();

                foreach (var c in dto.Categories)
                    await UpdateProductCategoryAsync(c.CategoryId.ToString(), extender.NOPCProductID);

                stopwatch.Stop();
                _totalCategoryMappingTime += stopwatch.ElapsedMilliseconds;
            }

            // Units are always processed, even for an empty unit list; the helper decides what an
            // empty list means.
            await UpdateProductUnitsAsync(dto.Units, extender.NOPCProductID);

            await UpdateUrlRecord(product);
        }
        else
        {
            // The message uses the extender's ids because there is no product to report on.
            _updateErrors++;
            _stringBuilder.AppendLine($"Product update failed. Product with id {extender.NOPCProductID} was not found. ProductExtender ID: {extender.Id}");
        }
    }

    /// <summary>
    /// Exceptions are caught, counted and logged with message and stack trace, so UpdateProduct
    /// carries on to categories and units even if this update fails.
    /// </summary>
    private async Task UpdateNopCommerceProductAsync(int productId, ProductDTO dto)
    {
        try
        {
            // The CASE guards keep existing values on sentinel input. For example, Price 0 leaves
            // the stored price unchanged while 12.5 overwrites it, and StockQuantity -1 keeps the
            // stored stock while 0 sets it to zero.
            string sql = @"
        UPDATE Product
        SET 
            Name = @Name,
            ManufacturerPartNumber = @PartNumber,
            ShortDescription = @Description,
            Price = CASE WHEN @Price > 0 THEN @Price ELSE Price END,
            StockQuantity = CASE WHEN @StockQuantity >= 0 THEN @StockQuantity ELSE StockQuantity END
        WHERE Id = @ProductId";

            using (var connection = new Microsoft.Data.SqlClient.SqlConnection(_ConnectionString))
            using (var command = new Microsoft.Data.SqlClient.SqlCommand(sql, connection))
            {
                // Null strings are sent as DBNull, so a null DTO field writes NULL into the column
                // rather than keeping the old value.
                command.Parameters.AddWithValue("@Name", dto.Name ?? (object)System.DBNull.Value);
                command.Parameters.AddWithValue("@PartNumber", dto.PartNumber ?? (object)System.DBNull.Value);
                command.Parameters.AddWithValue("@Description", dto.Description ?? (object)System.DBNull.Value);
                command.Parameters.AddWithValue("@Price", dto.Price);
                command.Parameters.AddWithValue("@StockQuantity", dto.StockQuantity);
                command.Parameters.AddWithValue("@ProductId", productId);

                connection.Open();
                await command.ExecuteNonQueryAsync();
            }
        }
        catch (Exception exc)
        {
            // Both the exception message and the stack trace go into the log.
            _updateErrors++;
            _stringBuilder.AppendLine($"Error updating NopCommerce Product (ID: {productId}): {exc.Message}; {exc.StackTrace}");
        }
    }

    /// <summary>
    /// Targets the ProductExtender row by its ID with the ERP fields; any failure is caught,
    /// counted, and logged with the stack trace only.
    /// </summary>
    private async Task UpdateProductExtenderAsync(ProductExtender extender, ProductDTO dto)
    {
        try
        {
            string sql = @"
        UPDATE ProductExtender
        SET 
            Name = @Name,
            SegmentCode = @SegmentCode,
            AlternativeName = @AlternativeName,
            PartNumber = @PartNumber,          
            IsInStock = @IsInStock,
            IsPublic = @IsPublic,
            IsNew = @IsNew,
            IsMecArticle = @IsMecArticle,
            WebSegment = @WebSegment,
            Description = @Description,
            Specialka = @Specialka,
            ImageID = @ImageID,
            ImageName = @ImageName,
            DocumentIds = @DocumentIds,
            FileExt = @FileExt
        WHERE ID = @ID";

            using (var connection = new Microsoft.Data.SqlClient.SqlConnection(_ConnectionString))
            using (var command = new Microsoft.Data.SqlClient.SqlCommand(sql, connection))
            {
                connection.Open();
                await command.ExecuteNonQueryAsync();
            }
        }
        catch (Exception exc)
        {
            _updateErrors++;
            _stringBuilder.AppendLine($"Error updating ProductExtender (ID: {extender.Id}): {exc.StackTrace}");
        }
    }

    /// <summary>
    /// Maps an ERP category id to a nopCommerce category in two hops (category extender, then
    /// Category) and points the product's mapping at it. Either lookup failing counts as an error
    /// and leaves the mapping untouched.
    /// </summary>
    private async Task UpdateProductCategoryAsync(string categoryERPId, int productID)
    {
        // The ERP id is matched case-insensitively, so "ab12" and "AB12" find the same extender.
        var categorySegment = await _segmentExtenderRepository.Table.FirstOrDefaultAsync(c => c.ExternalERPID.Equals(categoryERPId, StringComparison.InvariantCultureIgnoreCase));

        if (categorySegment == null)
        {
            _updateErrors++;
            _stringBuilder.AppendLine($"Could not find segment extender with segmentCode: {categoryERPId}. Product with id {productID} could not be updated.");
            return;
        }

        var category = await _categoryRepository.Table.FirstOrDefaultAsync(c => c.Id == categorySegment.NOPCCategoryID);

        if (category == null)
        {
            _updateErrors++;
            _stringBuilder.AppendLine($"Category with ID {categorySegment.NOPCCategoryID} was not found. Product with id {productID} could not be updated.");
            return;
        }

        // Only the first mapping for the product is looked at; any other mappings it has are
        // neither read nor changed.
        var currentProductCategory = await _productCategoryRepository.Table.FirstOrDefaultAsync(pc => pc.ProductId == productID);

        if (currentProductCategory == null)
        {

            // A new mapping always gets DisplayOrder 1 and is not featured.
            var newProductCategoryMapping = new ProductCategory
            {
                ProductId = productID,
                CategoryId = category.Id,
                DisplayOrder = 1,
                IsFeaturedProduct = false,
            };

            await _productCategoryRepository.InsertAsync(newProductCategoryMapping);
            _stringBuilder.AppendLine($"No category mapping found for product {productID}. New category mapping created with id {category.Id}.");
            return;
        }

        // Already pointing at the right category: nothing is written and nothing is logged.
        if (currentProductCategory.CategoryId == category.Id)
            return;

        currentProductCategory.CategoryId = category.Id;
        await _productCategoryRepository.UpdateAsync(currentProductCategory);

        _stringBuilder.AppendLine($"Category mapping for product {productID} updated to category ID {category.Id}.");
    }

    /// <summary>
    /// Runs the image and attachment sync for every extender row with the given ERP id, so one ERP
    /// product linked to several nopCommerce products updates each of them.
    /// </summary>
    public async Task ProcessFilesByExternalID(ProductFileDTO productFiles)
    {
        // ExternalERPID is compared as a string, so the DTO's id is converted with ToString before
        // matching.
        var productExtenderInfo = _ProductExtender.Table.Where(e => e.ExternalERPID == productFiles.ExternalERPID.ToString()).ToList();

        foreach (var productExtender in productExtenderInfo)
        {
            var (updatedPictureIds, currentProductPictures) = await ProcessImages(productExtender.NOPCProductID, productFiles.ProductImages.ToList());

            // Pictures that existed before this run and were not matched by any incoming image are
            // removed. Pictures inserted during the run are absent from the snapshot, so they are
            // never deleted here.
            var picturesToDelete = currentProductPictures.Where(pp => !updatedPictureIds.Contains(pp.Id)).ToList();

            foreach (var pic in picturesToDelete)
            {
                await _pictureService.DeletePictureAsync(pic);
                _totalImagesDeleted++;
            }

            var (newAttachmentIds, currentProductAttachments) = await ProcessAttachments(productExtender.NOPCProductID, productFiles.ProductFiles.ToList());

            // Attachments without an external id (null, empty, or Guid.Empty) are never removed
            // here, so only ERP-sourced attachments are pruned.
            var attachmentsToDelete = currentProductAttachments.Where(a => !newAttachmentIds.Contains(a.Id) &&
                                                                           !string.IsNullOrEmpty(a.ExternalID) &&
                                                                           !a.ExternalID.Equals(Guid.Empty.ToString(), StringComparison.InvariantCultureIgnoreCase)).ToList();

            foreach (var atch in attachmentsToDelete)
                await _productAttachmentService.DeleteProductAttachmentAsync(atch.Id);
        }
    }

    /// <summary>
    /// Returns the ids of pictures to keep (matched or newly inserted) together with the pre-run
    /// snapshot of the product's pictures; the caller diffs the two.
    /// </summary>
    private async Task<(List<int> UpdatedPictureIds, List<Picture> CurrentProductPictures)> ProcessImages(int productID, List<ImageDTO> imageDTOs)
    {
        var updatedPictureIds = new List<int>();
        var currentProductPictures = (await _pictureService.GetPicturesByProductIdAsync(productID)).ToList();

        // Hashes of existing pictures are computed once up front; they are consulted only when
        // several pictures share a file name.
        var pictureHashes = new Dictionary<int, string>();

        foreach (var picture in currentProductPictures)
        {
            var pictureBinary = await _pictureService.GetPictureBinaryByPictureIdAsync(picture.Id);

            if (pictureBinary?.BinaryData != null)
            {
                pictureHashes[picture.Id] = ComputeHash(pictureBinary.BinaryData);
            }
        }

        foreach (var imageDTO in imageDTOs)
        {
            var dtoFileNameWithoutExtension = Path.GetFileNameWithoutExtension(imageDTO.FileName);

            var stopwatch = Stopwatch.StartNew();

            // Pictures are matched by SeoFilename against the incoming file name without its
            // extension, e.g. "pump.jpg" matches SeoFilename "pump".
            var matchingPictures = currentProductPictures
                .Where(p => p.SeoFilename == dtoFileNameWithoutExtension)
                .ToList();

            Picture? productPicture = null;

            // A single name match is reused without comparing content, so a changed image under
            // the same file name is not replaced.
            if (matchingPictures.Count == 1)
            {
                productPicture = matchingPictures.First();
            }
            else if (matchingPictures.Count > 1)
            {
                // Among several same-named pictures, the one with identical SHA-256 content is
                // kept; if none matches, a new picture is inserted.
                var newImageHash = ComputeHash(imageDTO.FileImage);
                productPicture = matchingPictures
                    .FirstOrDefault(p => pictureHashes.TryGetValue(p.Id, out var hash) && hash == newImageHash);
            }

            stopwatch.Stop();
            _comparisonDurations.Add(stopwatch.ElapsedMilliseconds);

            // A new picture is inserted with the MIME type derived from the extension and the name
            // as its SEO filename, then linked to the product with DisplayOrder 1.
            if (productPicture == null)
            {
                var saveStopwatch = Stopwatch.StartNew();

                productPicture = await _pictureService.InsertPictureAsync(
                    imageDTO.FileImage,
                    ImageExtension.GetMimeTypeFromExtension(imageDTO.FileExtension),
                    dtoFileNameWithoutExtension);

                await _productPictureRepository.InsertAsync(new ProductPicture
                {
                    ProductId = productID,
                    PictureId = productPicture.Id,
                    DisplayOrder = 1,
                });

                saveStopwatch.Stop();
                _saveDurations.Add(saveStopwatch.ElapsedMilliseconds);
                _totalImagesInserted++;
            }

            // Reused and inserted ids both go into the keep list, so neither is deleted by the
            // caller.
            updatedPictureIds.Add(productPicture.Id);
        }

        return (updatedPictureIds, currentProductPictures);
    }

    /// <summary>
    /// Returns the ids of attachments that should remain and the snapshot of attachments taken
    /// before any changes.
    /// </summary>
    private async Task<(List<int> NewAttachmentIds, List<ProductAttachmentEntity> CurrentAttachments)> ProcessAttachments(int productID, List<ProductDocumentDTO> nonFilteredAttachmentDTOs)
    {
        var currentAttachments = await _productAttachmentService.GetProductAttachmentsByProductIdAsync(productID);
        List<int> newAttachmentIds = new List<int>();

        // Incoming files are first narrowed by the service's extension filter; filtered-out files
        // are neither saved nor counted as kept.
        var attachmentDTOs = _productAttachmentService.FilterAttachmentsByExtension(nonFilteredAttachmentDTOs);

        var currentProductAttachments = currentAttachments.ToList();

        foreach (var attachmentDTO in attachmentDTOs)
        {
            // Attachments are matched by exact FileName; a new file name always results in a save.
            var matchingAttachment = currentProductAttachments.FirstOrDefault(p => p.FileName == attachmentDTO.FileName);

            if (matchingAttachment == null)
            {
                int savedAttachmentID = await SaveAttachmentAsync(attachmentDTO, productID);
                newAttachmentIds.Add(savedAttachmentID);
            }
            else
            {
                string currentAttachmentHash = ComputeHash(matchingAttachment.BinaryData);
                string attachmentDTOHash = ComputeHash(attachmentDTO.FileImage);

                // Changed content replaces the attachment: the old record is deleted and a new one
                // is saved under a new id. Identical content keeps the existing id.
                if (currentAttachmentHash != attachmentDTOHash)
                {
                    await _productAttachmentService.DeleteProductAttachmentAsync(matchingAttachment.Id);
                    int savedAttachmentID = await SaveAttachmentAsync(attachmentDTO, productID);
                    newAttachmentIds.Add(savedAttachmentID);
                }
                else
                {
                    newAttachmentIds.Add(matchingAttachment.Id);
                }
            }
        }

        // The snapshot list is returned unchanged, so attachments saved during this call are not
        // part of it.
        return (newAttachmentIds, currentProductAttachments);
    }

    /// <summary>
    /// Saves one attachment at the next display order the service reports for the product and
    /// returns the new record id.
    /// </summary>
    private async Task<int> SaveAttachmentAsync(ProductDocumentDTO attachmentDTO, int productID)
    {
        // The display order is fetched per save, so several new attachments for one product get
        // successive positions as the service computes them.
        var attachmentDisplayOrder = _productAttachmentService.GetNewNextDisplayOrder(productID).Result;

        int savedAttachmentID = await _productAttachmentService.SaveProductAttachmentAsync(
            productID,
            attachmentDTO.ExternalID.HasValue ? attachmentDTO.ExternalID.Value.ToString() : "",
            attachmentDTO.FileName,
            attachmentDTO.FileImage,
            attachmentDTO.FileExtension,
            attachmentDisplayOrder,
            attachmentDTO.Description);

        return savedAttachmentID;
    }

    /// <summary>
    /// SHA-256 gives 32 bytes; BitConverter renders them as "AB-CD-…", and stripping dashes and
    /// lowercasing yields a 64-character hex string that can be compared with ==.
    /// </summary>
    private static string ComputeHash(byte[] data)
    {
        using (var sha256 = SHA256.Create())
        {
            var hashBytes = sha256.ComputeHash(data);
            return BitConverter.ToString(hashBytes).Replace("-", "").ToLowerInvariant();
        }
    }

    /// <summary>
    /// Delegates to ProductUnitHelper, passing the shared log and current error count; the helper
    /// returns the updated count.
    /// </summary>
    private async Task UpdateProductUnitsAsync(IEnumerable<UnitDTO> unitDTOs, int nopProductID)
    {
        Stopwatch stopwatch = Stopwatch.StartNew();
        // Assigning the result keeps the counter in step with errors the helper adds.
        _updateErrors = await _productUnitHelper.SetOrUpdateProductUnitsAsync(nopProductID, unitDTOs, _stringBuilder, _updateErrors);

        stopwatch.Stop();

        _totalProductUnitsUpdateProcessingTime += stopwatch.ElapsedMilliseconds;
    }

    /// <summary>
    /// Regenerates the SEO slug from the product name and saves it only when it differs from the
    /// active slug.
    /// </summary>
    private async Task UpdateUrlRecord(Product product)
    {
        // An empty name is logged, but slug generation still proceeds.
        if (string.IsNullOrWhiteSpace(product.Name))
            _stringBuilder.AppendLine($"{nameof(ProductUpdateProcessor)}: UpdateUrlRecord error: Product name cannot be empty. ProductID {product.Id}");

        var currentSlug = await _urlRecordService.GetActiveSlugAsync(product.Id, nameof(Product));
        var newSlug = await _urlRecordService.GetSeNameAsync(product.Name);

        // The comparison ignores case, so a name change that only alters letter case does not save
        // a new slug.
        if (!string.Equals(currentSlug, newSlug, StringComparison.OrdinalIgnoreCase))
        {
            await _urlRecordService.SaveSlugAsync(product, newSlug);
        }
    }
}
