using Fendalia.Plugin.Widgets.ProductAttachments.DTOs;
using Fendalia.Plugin.Widgets.ProductAttachments.Core.Domain;
using Fendalia.Plugin.Widgets.ProductAttachments.Presentation.Models;
using Fendalia.Plugin.Widgets.ProductAttachments.Services.Interfaces;
using Nop.Web.Areas.Admin.Models.Catalog;
using Nop.Web.Framework.Models.Extensions;
using Nop.Data;
using System.Text;

namespace Fendalia.Plugin.Widgets.ProductAttachments.Services.Implementations;
/// <summary>
/// Base for attachment services: keeps metadata in the repository and leaves binary storage to
/// subclasses through the four abstract methods.
/// </summary>
public abstract class ProductAttachmentServiceBase : IProductAttachmentService
{
    #region Fields

    protected readonly IRepository<ProductAttachmentEntity> _productAttachmentRepository;

    #endregion
    #region Ctor
    protected ProductAttachmentServiceBase(
        IRepository<ProductAttachmentEntity> productAttachmentRepository)
    {
        _productAttachmentRepository = productAttachmentRepository;
    }
    #endregion

    #region Methods

    /// <summary>
    /// Saves a product attachment to the database.
    /// If an attachment with the same file name already exists for the product, the save operation is skipped.
    /// </summary>
    /// <param name="productID">The product ID.</param>
    /// <param name="externalID">The ERP ID of the product attachment.</param>
    /// <param name="fileName">The file name of the attachment.</param>
    /// <param name="fileContent">The binary content of the file.</param>
    /// <param name="extension">The file extension (e.g., ".pdf", ".jpg").</param>
    /// <param name="displayOrder">The display order of the attachment (default is 0).</param>
    /// <param name="description">A description or additional metadata to associate with the attachment.</param>
    /// <param name="log">Optional log to record the operation process, including a message if the save is skipped.</param>
    /// <returns>The ID of the created product attachment, or 0 if the save was skipped.</returns>
    public virtual async Task<int> SaveProductAttachmentAsync(int productID, string? externalID, string fileName, byte[] fileContent, string extension, int displayOrder = 0, string description = "", StringBuilder? log = null)
    {
        // Validation runs before the duplicate lookup, so bad input throws instead of being logged
        // as a skip.
        ValidateSaveInput(productID, fileName, fileContent, extension);

        // Check for duplicates
        var existingAttachment = await _productAttachmentRepository.Table
            .FirstOrDefaultAsync(a => a.ProductID == productID && a.FileName == fileName);

        // Duplicates are matched on product ID plus exact file name; a match returns 0 and writes
        // nothing to storage or the database.
        if (existingAttachment is not null)
        {
            log?.AppendLine($"Attachment with the same name '{fileName}' already exists for product ID {productID}. Save operation skipped.");
            return 0;
        }

        // Delegate binary storage to subclass
        var storageResult = await SaveBinaryDataAsync(productID, externalID!, fileName, fileContent, extension, description);

        // Prepare the entity with metadata
        var productAttachment = new ProductAttachmentEntity
        {
            ProductID = productID,
            ExternalID = externalID,
            FileName = fileName,
            BinaryData = storageResult.BinaryData,
            Extension = extension,
            DisplayOrder = displayOrder == 0 ? await GetNewNextDisplayOrder(productID) : displayOrder,
            Description = description,
            CreatedDate = DateTime.UtcNow,
            StorageObjectKey = storageResult.StorageObjectKey
        };

        // Id is only meaningful after InsertAsync, which is why the log and return come after it.
        await _productAttachmentRepository.InsertAsync(productAttachment);
        log?.AppendLine($"ProductAttachment successfully saved. ID: {productAttachment.Id}");
        return productAttachment.Id;
    }

    /// <summary>
    /// Unlike save, an update does no duplicate-name check and takes the display order as given,
    /// including 0.
    /// </summary>
    public virtual async Task UpdateProductAttachmentAsync(int productAttachmentID, byte[] fileContent, string fileName, string extension, int displayOrder, string description)
    {
        ValidateUpdateInput(fileContent, fileName, extension);

        // Throws ArgumentException for an unknown ID before any storage call is made.
        var productAttachment = await GetProductAttachmentByIdAsync(productAttachmentID);

        // Storage is updated before the entity fields change, so the subclass still sees the old
        // file name and extension on the attachment.
        await UpdateBinaryDataAsync(productAttachment, fileContent, fileName, extension, description);

        productAttachment.FileName = fileName;
        productAttachment.Extension = extension;
        productAttachment.DisplayOrder = displayOrder;
        productAttachment.Description = description;

        await _productAttachmentRepository.UpdateAsync(productAttachment);
    }


    /// <summary>
    /// Stored binary data is removed first; if that throws, the database row is kept.
    /// </summary>
    public virtual async Task DeleteProductAttachmentAsync(int productAttachmentID)
    {
        var productAttachment = await GetProductAttachmentByIdAsync(productAttachmentID);

        // Delegate binary storage deletion to subclass
        await DeleteBinaryDataAsync(productAttachment);

        await _productAttachmentRepository.DeleteAsync(productAttachment);
    }

    public virtual async Task<byte[]> GetProductAttachmentBinaryDataAsync(int productAttachmentID)
    {
        var productAttachment = await GetProductAttachmentByIdAsync(productAttachmentID);

        // Delegate binary retrieval to subclass
        return await GetBinaryDataInternalAsync(productAttachment);
    }

    /// <summary>
    /// Inserts a new product attachment into the database.
    /// </summary>
    /// <param name="productAttachment">The product attachment entity to insert.</param>
    public virtual async Task InsertProductAttachmentAsync(ProductAttachmentEntity productAttachment)
    {
        await _productAttachmentRepository.InsertAsync(productAttachment);
    }

    /// <summary>
    /// Retrieves a paginated list of product attachments for the given product ID.
    /// </summary>
    /// <param name="searchModel">The search model containing paging and filtering information.</param>
    /// <returns>A paginated list of product attachments models.</returns>
    public virtual async Task<ProductAttachmentListModel> GetAllProductAttachmentsByProductIdAsync(ProductPictureSearchModel searchModel)
    {
        // This query's result is discarded; the paged list below runs its own query.
        await _productAttachmentRepository.Table
            .Where(pa => pa.ProductID == searchModel.ProductId)
            .ToListAsync();

        // The whole product's attachments are loaded into memory, then paged; no ordering is
        // applied, so page contents follow database return order.
        var productAttachments = _productAttachmentRepository.Table
            .Where(pa => pa.ProductID == searchModel.ProductId)
            .ToList()
            .ToPagedList(searchModel);

        // The mapping copies BinaryData, so each grid row carries the full file content when it is
        // stored inline.
        return await new ProductAttachmentListModel().PrepareToGridAsync(searchModel, productAttachments, () =>
        {
            // Map the attachments to the model
            var productAttachmentModels = new List<ProductAttachmentModel>();
            foreach (var productAttachment in productAttachments)
            {
                // Fill in the model values from the entity
                var productAttachmentModel = new ProductAttachmentModel
                {
                    Id = productAttachment.Id,
                    ProductID = productAttachment.ProductID,
                    ExternalID = productAttachment.ExternalID,
                    FileName = productAttachment.FileName,
                    BinaryData = productAttachment.BinaryData,
                    DisplayOrder = productAttachment.DisplayOrder,
                    Description = productAttachment.Description,
                    Extension = productAttachment.Extension,
                    CreatedDate = productAttachment.CreatedDate
                };
                // Add the fully populated model to the collection
                productAttachmentModels.Add(productAttachmentModel);
            }
            // Return the paginated list of product attachment models
            return productAttachmentModels.ToAsyncEnumerable();
        });
    }

    /// <summary>
    /// Retrieves a product attachment by its ID.
    /// </summary>
    /// <param name="productAttachmentID">The ID of the product attachment.</param>
    /// <returns>The product attachment.</returns>
    public virtual async Task<ProductAttachmentEntity> GetProductAttachmentByIdAsync(int productAttachmentID)
    {
        // Missing rows become ArgumentException rather than null, so callers never get null back.
        return await _productAttachmentRepository.GetByIdAsync(productAttachmentID, null, true, false)
            ?? throw new ArgumentException($"ProductAttachment with ID {productAttachmentID} not found.");
    }

    /// <summary>
    /// Returns the first row with that external ID across all products, or null when none exists.
    /// </summary>
    public virtual async Task<ProductAttachmentEntity?> GetByExternalErpIdAsync(string externalID)
    {
        if (string.IsNullOrWhiteSpace(externalID))
        {
            throw new ArgumentException("ExternalID cannot be null or empty.", nameof(externalID));
        }

        return await _productAttachmentRepository.Table
            .FirstOrDefaultAsync(pa => pa.ExternalID != null && pa.ExternalID == externalID);
    }

    /// <summary>
    /// Update the display order of product attachments for a specific product.
    /// </summary>
    /// <param name="productID">The product ID</param>
    /// <param name="newDisplayOrders">A dictionary containing the display order of the attachment (Key = Nop Product Attachment ID).</param>
    public virtual async Task UpdateProductAttachmentDisplayOrderAsync(int productID, Dictionary<int, int> newDisplayOrders)
    {
        // Retrieve all attachments for the given product
        var attachments = await _productAttachmentRepository.Table
            .Where(pa => pa.ProductID == productID)
            .ToListAsync();

        // Update the display order for each attachment
        foreach (var attachment in attachments)
        {
            // Attachments without an entry keep their order; dictionary keys that match no
            // attachment of this product are ignored.
            if (newDisplayOrders.TryGetValue(attachment.Id, out var newOrder))
            {
                attachment.DisplayOrder = newOrder;
            }
        }

        // All of the product's attachments are written back, changed or not.
        await _productAttachmentRepository.UpdateAsync(attachments);
    }

    /// <summary>
    /// Retrieves the next display order for product attachments (displayorder of uploading file will be last one).
    /// </summary>
    /// <param name="productID">The ID of the product.</param>
    /// <returns>The next display order.</returns>
    public virtual async Task<int> GetNewNextDisplayOrder(int productID)
    {
        var attachments = await GetProductAttachmentsByProductIdAsync(productID);
        // Gives max + 1, or 1 when the product has none; for orders 2, 5 and 3 the result is 6.
        return attachments.Select(pa => pa.DisplayOrder).DefaultIfEmpty(0).Max() + 1;
    }


    /// <summary>
    /// Retrieves all product attachments for a specific product.
    /// </summary>
    /// <param name="productID">The ID of the product.</param>
    /// <returns>A list of product attachments for the specified product.</returns>
    public virtual async Task<IList<ProductAttachmentEntity>> GetProductAttachmentsByProductIdAsync(int productID)
    {
        return await _productAttachmentRepository.Table
            .Where(pa => pa.ProductID == productID)
            .ToListAsync();
    }

    /// <summary>
    /// Filters the provided attachments, returning only those with supported document file extensions.
    /// If <see cref="ProductDocumentDTO.FileExtension"/> is null or whitespace, the extension is inferred from <see cref="ProductDocumentDTO.FileName"/>.
    /// </summary>
    /// <param name="attachments">The collection of downloaded attachments to filter. Must not be null.</param>
    /// <returns>
    /// An <see cref="IEnumerable{T}"/> of <see cref="ProductDocumentDTO"/> containing only attachments with allowed extensions.
    /// </returns>
    /// <remarks>
    /// Allowed extensions include: .pdf, .doc, .docx, .xls, .xlsx, .ppt, .pptx, .txt, .rtf, .odt, .ods, .odp.
    /// The filter is case-insensitive and ignores leading/trailing whitespace in extensions.
    /// </remarks>
    /// <exception cref="ArgumentNullException">
    /// Thrown if <paramref name="attachments"/> is null.
    /// </exception>
    public virtual IEnumerable<ProductDocumentDTO> FilterAttachmentsByExtension(IEnumerable<ProductDocumentDTO> attachments)
    {
        // Extensions are matched with their leading dot, so "pdf" without a dot is rejected.
        var allowedExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            ".pdf", ".doc", ".docx", ".xls", ".xlsx", ".ppt", ".pptx",
            ".txt", ".rtf", ".odt", ".ods", ".odp"
        };

        return attachments.Where(doc =>
        {
            // A blank FileExtension falls back to the file name's extension; a file name with no
            // extension gives an empty string and is filtered out.
            var ext = string.IsNullOrWhiteSpace(doc.FileExtension)
                ? Path.GetExtension(doc.FileName)
                : doc.FileExtension;

            ext = ext?.Trim().ToLowerInvariant();

            // The set already ignores case, so lower-casing only matters after trimming.
            return !string.IsNullOrWhiteSpace(ext) && allowedExtensions.Contains(ext);
        });
    }

    #endregion
    #region Private Methods
    /// <summary>
    /// Implementations return either inline BinaryData or a StorageObjectKey; the save copies both
    /// onto the entity.
    /// </summary>
    protected abstract Task<ProductAttachmentStorageResult> SaveBinaryDataAsync(int productID, string externalID, string fileName, byte[] fileContent, string extension, string? description);
    protected abstract Task UpdateBinaryDataAsync(ProductAttachmentEntity attachment, byte[] fileContent, string fileName, string extension, string? description);
    protected abstract Task DeleteBinaryDataAsync(ProductAttachmentEntity attachment);
    protected abstract Task<byte[]> GetBinaryDataInternalAsync(ProductAttachmentEntity attachment);

    protected virtual void ValidateSaveInput(int productID, string fileName, byte[] fileContent, string extension)
    {
        // Only 0 is rejected; negative product IDs pass.
        if (productID == 0)
        {
            throw new ArgumentException("ProductID cannot be 0.", nameof(productID));
        }

        if (string.IsNullOrWhiteSpace(fileName))
        {
            throw new ArgumentException("FileName cannot be null or empty.", nameof(fileName));
        }

        if (fileContent == null || fileContent.Length == 0)
        {
            throw new ArgumentException("FileContent cannot be null or empty.", nameof(fileContent));
        }

        if (string.IsNullOrWhiteSpace(extension))
        {
            throw new ArgumentException("Extension cannot be null or empty.", nameof(extension));
        }
    }

    protected virtual void ValidateUpdateInput(byte[] fileContent, string fileName, string extension)
    {
        if (fileContent is null || fileContent.Length == 0)
        {
            throw new ArgumentException("File content cannot be null or empty.", nameof(fileContent));
        }

        if (string.IsNullOrWhiteSpace(fileName))
        {
            throw new ArgumentException("File name cannot be null or empty.", nameof(fileName));
        }

        if (string.IsNullOrWhiteSpace(extension))
        {
            throw new ArgumentException("File extension cannot be null or empty.", nameof(extension));
        }
    }
    #endregion
}

/// <summary>
/// Holds where a saved file ended up: inline bytes or a key for external storage.
/// </summary>
public class ProductAttachmentStorageResult
{
    /// <summary>
    /// Gets or sets the binary data of the storage result. Must be null if the file is stored externally.
    /// </summary>
    public byte[] BinaryData { get; set; }

    /// <summary>
    /// Gets or sets the object key for external storage. Must not be null, empty, or whitespace if the file is stored externally.
    /// </summary>
    public string StorageObjectKey { get; set; }
}
