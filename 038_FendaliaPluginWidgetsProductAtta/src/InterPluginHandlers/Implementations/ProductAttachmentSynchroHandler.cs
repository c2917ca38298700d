/*
 * Syncs one incoming attachment, sent as JSON, with the attachments already stored for a product.
 * ProcessAttachments reads the payload into FileDTO and looks for a stored attachment whose
 * external ID equals the file's Guid. If the bytes match, it skips the file; if they differ, it
 * deletes the old attachment and saves the new one. A file with no match is saved as a new
 * attachment. Any exception inside the method is logged and swallowed, so callers never see it.
 */
using Fendalia.Nop.Utils.Logging;
using Fendalia.Plugin.Widgets.ProductAttachments.Services.Interfaces;
using System;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace Fendalia.Plugin.Widgets.ProductAttachments.InterPluginHandlers.Implementations
{
    public sealed class ProductAttachmentSynchroHandler
    {
        private readonly IProductAttachmentService _productAttachmentService;
        private StaticLoggerHelper _logger;

        public ProductAttachmentSynchroHandler(IProductAttachmentService productAttachmentService)
        {
            _productAttachmentService = productAttachmentService;
            _logger = new StaticLoggerHelper(nameof(ProductAttachmentSynchroHandler));
        }

        #region Methods

        internal async Task ProcessAttachments(int productId, string data)
        {
            try
            {
                var tmpObject = JsonSerializer.Deserialize<FileDTO>(data);
                var existingAttachments = await _productAttachmentService.GetProductAttachmentsByProductIdAsync(productId);
                // ExternalID holds FileId as text, and the check ignores case, so a Guid stored in
                // upper case still matches the lower-case ToString form.
                var currentProductAttachment = existingAttachments.FirstOrDefault(a => !string.IsNullOrEmpty(a.ExternalID) && a.ExternalID.Equals(tmpObject.FileId.ToString(), StringComparison.InvariantCultureIgnoreCase));
                // This is read before any deletion, and the save always uses it, so a replaced
                // attachment does not keep the old record's order.
                var newDisplayOrder = await _productAttachmentService.GetNewNextDisplayOrder(productId);
                if (currentProductAttachment != null)
                {

                    // Only a change in content triggers the replace; when the bytes match, a new
                    // file name or description alone is never saved.
                    if (!(await _productAttachmentService.GetProductAttachmentBinaryDataAsync(currentProductAttachment.Id)).SequenceEqual(tmpObject.ByteArray))
                    {
                        //udpate
                        await _productAttachmentService.DeleteProductAttachmentAsync(currentProductAttachment.Id);
                    }
                    else
                    {
                        _logger.LogInfo($"Attachment is same for product {productId}");
                        return;
                    }
                }
                await _productAttachmentService.SaveProductAttachmentAsync(productId, tmpObject.FileId.ToString(), tmpObject.FileName, tmpObject.ByteArray, tmpObject.FileExtension, newDisplayOrder, tmpObject.Description, null);

                _logger.LogInfo($"Inserted/Updated attachment for product {productId}.");
            }
            catch (Exception e)
            {
                _logger.LogError("Attachment insert/update failed.", e);
            }
        }

        #endregion

        #region Helpers

        public class BaseEntityDTO
        {
            public string? ID { get; set; }
        }

        /// <summary>
        /// System.Text.Json fills this with its default options, which match JSON keys to these
        /// property names case-sensitively.
        /// </summary>
        public class FileDTO
        {
            public Guid? FileId { get; set; }
            public string? FileName { get; set; }
            public string? FileExtension { get; set; }
            public string? Description { get; set; }
            public Guid? EntityID { get; set; }
            public byte[]? ByteArray { get; set; }
        }

        #endregion
    }
}
