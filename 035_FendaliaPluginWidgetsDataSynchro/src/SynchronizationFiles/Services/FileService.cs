/*
 * Applies incoming file records to catalog entities. Each record is matched to a category or
 * product through an extender table that holds an external ID, then stored as a category picture,
 * a product picture or a product attachment. ProcessFiles handles the records one at a time,
 * awaiting each before starting the next. The helpers compare incoming bytes with stored bytes so
 * that unchanged content is skipped. Failures inside the helpers, and lookup misses, are logged to
 * one named logger and not rethrown, so a single bad record does not end the batch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Fendalia.Nop.Utils.Extensions;
using Fendalia.Nop.Utils.Logging;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCategories.Core.Domain;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationFiles.DTOs;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationProducts.Core.Domain;
using Fendalia.Plugin.Widgets.ProductAttachments.Services.Interfaces;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Services.Media;
using Nop.Web.Factories;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationFiles.Services
{
    public class FileService
    {
        private readonly IPictureService _pictureService;
        private readonly global::Nop.Data.IRepository<Category> _categoryRepository;
        private readonly global::Nop.Data.IRepository<CategoryExtender> _categoryExtenderRepository;
        private readonly global::Nop.Data.IRepository<Product> _productRepository;
        private readonly global::Nop.Data.IRepository<ProductExtender> _productExtenderRepository;
        private readonly global::Nop.Data.IRepository<ProductPicture> _productPictureRepository;
        private readonly IProductAttachmentService _productAttachmentService;
        /// <summary>
        /// Created once in the constructor, so every message from this instance goes to the same
        /// named log.
        /// </summary>
        private StaticLoggerHelper _logger;
        public FileService(IPictureService pictureService,
            global::Nop.Data.IRepository<Category> categoryRepository,
            global::Nop.Data.IRepository<CategoryExtender> categoryExtenderRepository,
            global::Nop.Data.IRepository<Product> productRepository,
            global::Nop.Data.IRepository<ProductExtender> productExtenderRepository,
            global::Nop.Data.IRepository<ProductPicture> productPictureRepository,
            IProductAttachmentService productAttachmentService)
        {
            _pictureService = pictureService;
            _categoryRepository = categoryRepository;
            _categoryExtenderRepository = categoryExtenderRepository;
            _productRepository = productRepository;
            _productExtenderRepository = productExtenderRepository;
            _productPictureRepository = productPictureRepository;
            _productAttachmentService = productAttachmentService;

            _logger = new StaticLoggerHelper("SynchroFileJobLog");
        }

        /// <summary>
        /// Returns "Success" whenever no exception escapes, even if some records only produced log
        /// errors; an empty sequence returns it at once. The extender lookups in InsertOrUpdateFile
        /// sit outside any try block, so an exception there ends the loop and leaves earlier
        /// records already applied.
        /// </summary>
        public async Task<string> ProcessFiles(IEnumerable<FileDTO> fileDTOs)
        {
            foreach (FileDTO fileDTO in fileDTOs)
            {
                await InsertOrUpdateFile(fileDTO);
            }

            return "Success";
        }

        private async Task InsertOrUpdateFile(FileDTO fileDTO)
        {
            // The Category branch never reads FileType, so any file sent for a category is stored
            // as its picture; only products distinguish images from attachments.
            switch (fileDTO.EntityType)
            {
                case EntityTypeEnum.Category:
                    // The HasValue test sits inside the predicate, so a null EntityID matches no
                    // row and is logged as not found. A value such as 42 is compared as the string
                    // "42" against ExternalERPID, and if several rows match, the first one is
                    // used.
                    var categoryExtender = _categoryExtenderRepository.Table
                        .FirstOrDefault(c => fileDTO.EntityID.HasValue && c.ExternalERPID == fileDTO.EntityID.ToString());

                    if (categoryExtender != null)
                    {
                        var category = await _categoryRepository.GetByIdAsync(categoryExtender.NOPCCategoryID);

                        // When the extender exists but its category id resolves to nothing, the
                        // record is dropped without a log entry, unlike the product branch.
                        if (category != null)
                        {
                            await InsertOrUpdateCategoryImageAsync(category, fileDTO);
                        }
                    }
                    else
                    {
                        _logger.LogError($"CategoryExtender not found for EntityID {fileDTO.EntityID}.");
                    }
                    break;
                case EntityTypeEnum.Product:
                    // Same string matching as for categories, but against ExternalID on the
                    // product extender.
                    ProductExtender productExtender = _productExtenderRepository.Table
                        .FirstOrDefault(p => fileDTO.EntityID.HasValue && p.ExternalID == fileDTO.EntityID.ToString());

                    if (productExtender != null)
                    {
                        _logger.LogInfo($"Found {fileDTO.EntityType}.");
                        var product = await _productRepository.GetByIdAsync(productExtender.NOPCProductID);
                        if (product != null)
                        {
                            // Product files are routed by FileType; any value other than Image or
                            // Attachment is logged and ignored.
                            switch (fileDTO.FileType)
                            {
                                case FileTypeEnum.Image:
                                    await InsertOrUpdateProductImageAsync(product, fileDTO);
                                    break;
                                case FileTypeEnum.Attachment:
                                    await InsertOrUpdateAttachmentAsync(product, fileDTO);
                                    break;
                                default:
                                    _logger.LogError($"Unknown FileType {fileDTO.FileType} for file {fileDTO.FileName}");
                                    break;
                            }
                        }
                        else
                        {
                            _logger.LogError($"Product not found for ProductExtender NOPCProductID {productExtender.NOPCProductID}.");
                        }

                    }
                    else
                    {
                        _logger.LogError($"ProductExtender not found for EntityID {fileDTO.EntityID}.");
                    }

                    break;
                default:
                    _logger.LogError($"Unknown EntityType {fileDTO.EntityType} for file {fileDTO.FileName}");
                    break;
            }
        }
        /// <summary>
        /// An existing attachment is identified by comparing its ExternalID with the incoming
        /// FileId, ignoring case. Attachments with an empty ExternalID are never matched.
        /// </summary>
        private async Task InsertOrUpdateAttachmentAsync(Product product, FileDTO fileDTO)
        {
            try
            {
                var existingAttachment = (await _productAttachmentService.GetProductAttachmentsByProductIdAsync(product.Id))
                    .FirstOrDefault(a => !string.IsNullOrEmpty(a.ExternalID) && a.ExternalID.Equals(fileDTO.FileId.ToString(), StringComparison.InvariantCultureIgnoreCase));



                // The next display order is read before any delete. A replaced attachment
                // therefore gets this newly computed order and does not keep the old attachment's
                // position.
                int newDisplayOrder = _productAttachmentService.GetNewNextDisplayOrder(product.Id).Result;
                if (existingAttachment != null)
                {
                    // Compares the stored and incoming bytes element by element. Identical content
                    // returns early; different content deletes the old attachment so the save
                    // below acts as a replacement.
                    if (!(await _productAttachmentService.GetProductAttachmentBinaryDataAsync(existingAttachment.Id)).SequenceEqual(fileDTO.ByteArray))
                    {
                        await _productAttachmentService.DeleteProductAttachmentAsync(existingAttachment.Id);
                    }
                    else
                    {
                        _logger.LogInfo($"Attachment is same for product {product.Id}");
                        return;
                    }
                }

                // FileId is stored as the attachment's external ID, which is the value the lookup
                // above uses on later runs to find this attachment again.
                await _productAttachmentService.SaveProductAttachmentAsync(
                    product.Id,
                    fileDTO.FileId.ToString(),
                    fileDTO.FileName,
                    fileDTO.ByteArray,
                    fileDTO.FileExtension,
                    newDisplayOrder,
                    fileDTO.Description, null
                    );

                _logger.LogInfo($"Inserted/Updated attachment for product {product.Id}.");
            }
            catch (Exception ex)
            {
                // Any failure in lookup, compare, delete or save is logged and swallowed, so
                // processing moves on to the next record.
                _logger.LogError("Attachment insert/update failed.", ex);
            }

        }
        /// <summary>
        /// A category holds a single picture through PictureId. If no picture is found for that id,
        /// the new image is inserted straight away without any comparison.
        /// </summary>
        private async Task InsertOrUpdateCategoryImageAsync(Category category, FileDTO fileDTO)
        {
            try
            {
                var currentPicture = await _pictureService.GetPictureByIdAsync(category.PictureId);

                if (currentPicture != null)
                {
                    var existingPictureBinary = await _pictureService.GetPictureBinaryByPictureIdAsync(currentPicture.Id);
                    if (existingPictureBinary.BinaryData.SequenceEqual(fileDTO.ByteArray))
                    {
                        _logger.LogInfo($"Image is same for category {category.Id}");
                        return;
                    }
                    else
                    {
                        // The old picture is deleted before the new one is inserted. The
                        // category's PictureId is reassigned only after the insert returns.
                        await _pictureService.DeletePictureAsync(currentPicture);
                    }
                }

                // The MIME type comes from the file extension, and the file name is passed as the
                // picture's name.
                var picture = await _pictureService.InsertPictureAsync(fileDTO.ByteArray, ImageExtension.GetMimeTypeFromExtension(fileDTO.FileExtension), fileDTO.FileName);
                _logger.LogInfo($"Inserted picture {picture.Id} for category {category.Id}.");
                if (picture != null)
                {
                    category.PictureId = picture.Id;
                    // Persists the new PictureId, so the category points to the inserted picture.
                    await _categoryRepository.UpdateAsync(category);
                    _logger.LogInfo($"Inserted image for category {category.Id}.");
                }
            }
            catch (Exception ex)
            {
                _logger.LogError($"Failed to insert image for category {category.Id}.", ex);
            }
        }

        /// <summary>
        /// Product images are only ever added here; no existing product picture is removed or
        /// replaced.
        /// </summary>
        private async Task InsertOrUpdateProductImageAsync(Product product, FileDTO fileDTO)
        {
            try
            {
                var currentPictures = (await _pictureService.GetPicturesByProductIdAsync(product.Id)).ToList();
                bool isFound = false;

                // The loop keeps going after a match, so every existing picture's binary is loaded
                // even when the first one already equals the incoming bytes.
                foreach (var picture in currentPictures)
                {

                    var existingPictureBinary = await _pictureService.GetPictureBinaryByPictureIdAsync(picture.Id);
                    if (existingPictureBinary.BinaryData.SequenceEqual(fileDTO.ByteArray))
                    {
                        isFound = true;
                    }
                }

                if (isFound)
                {
                    _logger.LogInfo($"Image is same for product");
                    return;
                }

                // ✅ Start measuring total save time
                var saveStopwatch = System.Diagnostics.Stopwatch.StartNew();

                // The insert is reached only when no existing picture of the product has identical
                // bytes.
                var picture2 = await _pictureService.InsertPictureAsync(fileDTO.ByteArray, ImageExtension.GetMimeTypeFromExtension(fileDTO.FileExtension), fileDTO.FileName);

                // Every picture inserted here is linked with DisplayOrder 1, so repeated inserts
                // share the same order value.
                await _productPictureRepository.InsertAsync(new ProductPicture
                {
                    ProductId = product.Id,
                    PictureId = picture2.Id,
                    DisplayOrder = 1
                });


                saveStopwatch.Stop();
                // The elapsed time covers only the picture insert and the product link, not the
                // earlier comparisons.
                _logger.LogInfo($"Inserted image for product {product.Id} in {saveStopwatch.ElapsedMilliseconds} ms.");

            }
            catch (Exception ex)
            {
                // Errors are logged with the product id and not rethrown, so the batch continues.
                _logger.LogError($"Failed to insert image for product {product.Id}.", ex);
            }
        }

    }
}
