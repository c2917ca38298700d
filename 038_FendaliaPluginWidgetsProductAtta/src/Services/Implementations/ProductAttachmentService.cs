/*
 * Keeps attachment bytes on the attachment entity itself instead of in an external store, so
 * StorageObjectKey is set to null on every save and update.
 */
using Fendalia.Plugin.Widgets.ProductAttachments.Core.Domain;
using Nop.Data;

namespace Fendalia.Plugin.Widgets.ProductAttachments.Services.Implementations
{
    public class ProductAttachmentService : ProductAttachmentServiceBase
    {
        public ProductAttachmentService(
            IRepository<ProductAttachmentEntity> productAttachmentRepository)
            : base(productAttachmentRepository)
        {
        }

        protected override Task<ProductAttachmentStorageResult> SaveBinaryDataAsync(
            int productID,
            string externalID,
            string fileName,
            byte[] fileContent,
            string extension,
            string description)
        {
            // Returns the input array itself as the data to store on the row.
            return Task.FromResult(new ProductAttachmentStorageResult
            {
                BinaryData = fileContent,
                StorageObjectKey = null
            });
        }

        protected override Task UpdateBinaryDataAsync(
            ProductAttachmentEntity attachment,
            byte[] fileContent,
            string fileName,
            string extension,
            string description)
        {
            attachment.BinaryData = fileContent;
            // Clearing the key marks the row as holding its content in BinaryData, even if it
            // earlier pointed at an external object.
            attachment.StorageObjectKey = null;
            return Task.CompletedTask;
        }

        protected override Task DeleteBinaryDataAsync(ProductAttachmentEntity attachment)
        {
            // There is nothing to remove here because the bytes exist only on the entity.
            return Task.CompletedTask;
        }

        protected override Task<byte[]> GetBinaryDataInternalAsync(ProductAttachmentEntity attachment)
        {
            // Null and zero-length content are both treated as absent and raise an error naming
            // the attachment id.
            if (attachment.BinaryData == null || attachment.BinaryData.Length == 0)
            {
                throw new InvalidOperationException(
                    $"ProductAttachment with ID {attachment.Id} does not contain binary data.");
            }

            return Task.FromResult(attachment.BinaryData);
        }
    }
}
