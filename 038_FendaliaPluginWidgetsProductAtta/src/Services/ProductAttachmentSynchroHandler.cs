/*
 * Applies one incoming file, sent as JSON, to a product's attachments. It finds the attachment
 * whose ExternalID matches the file id and leaves it alone if the content is identical; otherwise
 * it replaces that attachment or adds a new one. Every failure, from bad JSON to a storage error,
 * is logged and swallowed, so the caller is never told when the file was not applied.
 */
using Fendalia.Nop.Utils.Logging;
using Fendalia.Plugin.Widgets.ProductAttachments.Services.Interfaces;
using Fendalia.Plugin.Widgets.ProductAttachments.Services.Models;
using System.Text.Json;

namespace Fendalia.Plugin.Widgets.ProductAttachments.Services
{
    public sealed class ProductAttachmentSynchroHandler
    {
        private readonly IProductAttachmentService _productAttachmentService;
        private StaticLoggerHelper _logger;

        public ProductAttachmentSynchroHandler(
            IProductAttachmentService productAttachmentService)
        {
            _productAttachmentService = productAttachmentService;
            _logger = new StaticLoggerHelper(nameof(ProductAttachmentSynchroHandler));
        }

        internal async Task ProcessAttachments(
            int productId, string data)
        {
            try
            {
                var file = JsonSerializer.Deserialize<FileDTO>(data);
                var attachments = await _productAttachmentService.GetProductAttachmentsByProductIdAsync(productId);
                // Guid ToString gives lowercase hyphenated text and the match ignores case. A null
                // FileId becomes an empty string, which no non-empty ExternalID matches, so the
                // file is treated as new.
                var currentProductAttachment = attachments.FirstOrDefault(
                    a => !string.IsNullOrEmpty(a.ExternalID) &&
                    a.ExternalID.Equals(file.FileId.ToString(), StringComparison.InvariantCultureIgnoreCase));
                // Read before any delete takes place; a replaced file is saved with this value,
                // not with the old attachment's order.
                var newDisplayOrder = await _productAttachmentService.GetNewNextDisplayOrder(productId);

                if (currentProductAttachment is not null)
                {
                    // Compares against the content read through the service, so files held in the
                    // external stores, whose rows keep no BinaryData, are compared too.
                    if (!(await _productAttachmentService.GetProductAttachmentBinaryDataAsync(currentProductAttachment.Id)).SequenceEqual(file.ByteArray))
                    {
                        // Changed content is handled as a delete followed by the save below, not
                        // as an in-place update.
                        await _productAttachmentService.DeleteProductAttachmentAsync(currentProductAttachment.Id);
                    }
                    else
                    {
                        _logger.LogInfo($"Attachment is same for product {productId}");
                        return;
                    }
                }

                // Runs both when the content changed (after the delete) and when no match exists;
                // an unchanged file has returned above.
                await _productAttachmentService.SaveProductAttachmentAsync(productId,
                    file.FileId.ToString(), file.FileName,
                    file.ByteArray, file.FileExtension,
                    newDisplayOrder, file.Description, null);

                _logger.LogInfo($"Inserted/Updated attachment for product {productId}.");
            }
            catch (Exception ex)
            {
                _logger.LogError("Attachment insert/update failed.", ex);
            }
        }

        public class BaseEntityDTO
        {
            public string ID { get; set; }
        }

        /// <summary>
        /// System.Text.Json matches these property names case-sensitively by default and reads
        /// ByteArray from a Base64 string.
        /// </summary>
        public class FileDTO
        {
            public Guid? FileId { get; set; }
            public string FileName { get; set; }
            public string FileExtension { get; set; }
            public string Description { get; set; }
            public Guid? EntityID { get; set; }
            public byte[] ByteArray { get; set; }
        }
    }
}
