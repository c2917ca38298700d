/*
 * Stores attachment bytes in MinIO through FileSaveHubHandler and keeps only the object key it
 * returns on the attachment row. Each override either builds a request or passes the stored key,
 * then checks the handler's response. When the response reports failure, it throws
 * InvalidOperationException carrying the handler's error message. Save takes its key from the
 * response, while update, delete and load all use the key already on the entity.
 */
using Fendalia.Plugin.Widgets.ProductAttachments.Core.Domain;
using Fendalia.Plugin.Widgets.ProductAttachments.InterPluginHandlers.Implementations;
using Fendalia.Plugin.Widgets.ProductAttachments.Services.Implementations;
using Nop.Data;

namespace Fendalia.Plugin.Widgets.ProductAttachments.Services
{
    public class MinioProductAttachmentService : ProductAttachmentServiceBase
    {
        private readonly FileSaveHubHandler _fileSaveHubHandler;

        public MinioProductAttachmentService(
            IRepository<ProductAttachmentEntity> productAttachmentRepository,
            FileSaveHubHandler fileSaveHubHandler)
            : base(productAttachmentRepository)
        {
            _fileSaveHubHandler = fileSaveHubHandler;
        }

        protected override async Task<ProductAttachmentStorageResult> SaveBinaryDataAsync(
            int productID,
            string externalID,
            string fileName,
            byte[] fileContent,
            string extension,
            string description)
        {
            // A null ExternalId is sent as an empty string.
            var storageResponse = await _fileSaveHubHandler.SaveExternallyAsync(new InterPluginHandlers.Models.FileStorageRequest
            {
                ProductId = productID,
                ExternalId = externalID ?? string.Empty,
                FileName = fileName,
                FileExtension = extension,
                Description = description,
                BinaryData = fileContent
            });

            // Success alone is not enough: the handler must also confirm the file went to external
            // storage and return a key. A null response fails the first test, and the message then
            // has nothing after its prefix.
            if (storageResponse?.Success != true
                || storageResponse.StoredExternally != true
                || string.IsNullOrWhiteSpace(storageResponse.ObjectKey))
            {
                throw new InvalidOperationException(
                    $"MinIO save failed. {storageResponse?.ErrorMessage}");
            }

            // BinaryData stays null, so the row holds only the key.
            return new ProductAttachmentStorageResult
            {
                BinaryData = null,
                StorageObjectKey = storageResponse.ObjectKey
            };
        }

        protected override async Task UpdateBinaryDataAsync(
            ProductAttachmentEntity attachment,
            byte[] fileContent,
            string fileName,
            string extension,
            string description)
        {
            // The existing key tells the handler which object to replace.
            if (string.IsNullOrWhiteSpace(attachment.StorageObjectKey))
            {
                throw new InvalidOperationException("StorageObjectKey is missing for MinIO attachment.");
            }

            var storageResponse = await _fileSaveHubHandler.UpdateExternallyAsync(new InterPluginHandlers.Models.FileStorageRequest
            {
                ProductId = attachment.ProductID,
                ExternalId = attachment.ExternalID ?? string.Empty,
                ObjectKey = attachment.StorageObjectKey,
                FileName = fileName,
                FileExtension = extension,
                Description = description,
                BinaryData = fileContent
            });

            // Unlike save, only Success is checked, since the key is already known and stays
            // unchanged.
            if (storageResponse?.Success != true)
            {
                throw new InvalidOperationException(
                    $"MinIO update failed. {storageResponse?.ErrorMessage}");
            }

            // Clears any bytes on the row so the content lives only in external storage.
            attachment.BinaryData = null;
        }

        protected override async Task DeleteBinaryDataAsync(ProductAttachmentEntity attachment)
        {
            // A row with no key has no external object, so there is nothing to delete.
            if (string.IsNullOrWhiteSpace(attachment.StorageObjectKey))
            {
                return;
            }

            var storageResponse =
                await _fileSaveHubHandler.DeleteExternallyAsync(attachment.StorageObjectKey);

            // A failed delete throws, so the caller sees the error rather than carrying on as if
            // the object were gone.
            if (storageResponse?.Success != true)
            {
                throw new InvalidOperationException(
                    $"MinIO delete failed. {storageResponse?.ErrorMessage}");
            }
        }

        protected override async Task<byte[]> GetBinaryDataInternalAsync(
            ProductAttachmentEntity attachment)
        {
            if (string.IsNullOrWhiteSpace(attachment.StorageObjectKey))
            {
                throw new InvalidOperationException("StorageObjectKey is missing for MinIO attachment.");
            }

            var storageResponse =
                await _fileSaveHubHandler.LoadExternallyAsync(attachment.StorageObjectKey);

            // Null or empty content counts as a failed load; a successful response carrying a
            // zero-length array still throws.
            if (storageResponse?.Success != true
                || storageResponse.BinaryData is null
                || storageResponse.BinaryData.Length == 0)
            {
                throw new InvalidOperationException(
                    $"MinIO load failed. {storageResponse?.ErrorMessage}");
            }

            return storageResponse.BinaryData;
        }
    }
}
