/*
 * Stores attachment file bytes as blobs in an Azure Blob Storage container and keeps only the blob
 * name on the attachment row. The constructor reads the Azure settings, fails fast when they are
 * disabled or incomplete, and ensures the container exists. The base service calls the four
 * overrides to save, overwrite, delete and read content. Save builds a fresh key for each upload,
 * while update, delete and read all work from the key already stored on the entity.
 */
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using Fendalia.Plugin.Widgets.ProductAttachments.Core.Domain;
using Fendalia.Plugin.Widgets.ProductAttachments.Services.Implementations;
using Microsoft.AspNetCore.StaticFiles;
using Nop.Core.Configuration;
using Nop.Data;

namespace Fendalia.Plugin.Widgets.ProductAttachments.Services
{
    public class AzureProductAttachmentService : ProductAttachmentServiceBase
    {
        private readonly BlobContainerClient _blobContainerClient;

        public AzureProductAttachmentService(
            IRepository<ProductAttachmentEntity> productAttachmentRepository,
            AppSettings appSettings)
            : base(productAttachmentRepository)
        {
            // Construction fails for any of three config problems, so the service cannot be
            // created unless Azure storage is fully set up.
            var azureBlobConfig = appSettings.Get<AzureBlobConfig>();
            if (azureBlobConfig == null || !azureBlobConfig.Enabled)
            {
                throw new InvalidOperationException("Azure Blob Storage is not enabled.");
            }

            if (string.IsNullOrWhiteSpace(azureBlobConfig.ConnectionString))
            {
                throw new InvalidOperationException("Azure Blob connection string is missing.");
            }

            if (string.IsNullOrWhiteSpace(azureBlobConfig.ContainerName))
            {
                throw new InvalidOperationException("Azure Blob container name is missing.");
            }

            var blobServiceClient = new BlobServiceClient(azureBlobConfig.ConnectionString);

            // Azure container names must be lowercase, so " MyFiles " becomes "myfiles".
            _blobContainerClient = blobServiceClient.GetBlobContainerClient(
                azureBlobConfig.ContainerName.Trim().ToLowerInvariant());

            // This is a blocking call during construction. PublicAccessType.Blob lets individual
            // blobs be read anonymously by URL while the container listing stays private, and it
            // applies only if the container is created here.
            _blobContainerClient.CreateIfNotExists(PublicAccessType.Blob);
        }

        protected override async Task<ProductAttachmentStorageResult> SaveBinaryDataAsync(
            int productID,
            string externalID,
            string fileName,
            byte[] fileContent,
            string extension,
            string description)
        {
            // The key includes a unique segment per upload, so two uploads with the same name for
            // one product resolve to different blobs.
            var objectKey = BuildObjectKey(productID, fileName);
            var blobClient = _blobContainerClient.GetBlobClient(objectKey);

            await using var ms = new MemoryStream(fileContent);

            await blobClient.UploadAsync(ms, new BlobUploadOptions
            {
                HttpHeaders = new BlobHttpHeaders
                {
                    ContentType = ResolveContentType(extension)
                }
            });

            // BinaryData is null, so the row holds only the key and the bytes live in the blob.
            return new ProductAttachmentStorageResult
            {
                BinaryData = null,
                StorageObjectKey = objectKey
            };
        }

        protected override async Task UpdateBinaryDataAsync(
            ProductAttachmentEntity attachment,
            byte[] fileContent,
            string fileName,
            string extension,
            string description)
        {
            // Update needs the key from the earlier save; without it there is no blob to
            // overwrite.
            if (string.IsNullOrWhiteSpace(attachment.StorageObjectKey))
            {
                throw new InvalidOperationException("StorageObjectKey is missing for Azure attachment.");
            }

            // Reuses the stored key instead of building a new one, so the row's StorageObjectKey
            // stays correct after the content changes.
            var blobClient = _blobContainerClient.GetBlobClient(attachment.StorageObjectKey);

            await using var ms = new MemoryStream(fileContent);

            await blobClient.UploadAsync(ms, new BlobUploadOptions
            {
                HttpHeaders = new BlobHttpHeaders
                {
                    ContentType = ResolveContentType(extension)
                }
            });

            // Clears any bytes kept on the row so the content lives only in the blob.
            attachment.BinaryData = null;
        }

        protected override async Task DeleteBinaryDataAsync(ProductAttachmentEntity attachment)
        {
            // No key means no blob was ever written, so deletion quietly does nothing.
            if (string.IsNullOrWhiteSpace(attachment.StorageObjectKey))
                return;

            var blobClient = _blobContainerClient.GetBlobClient(attachment.StorageObjectKey);
            // Snapshots are removed with the blob, and a blob that is already gone raises no
            // error.
            await blobClient.DeleteIfExistsAsync(DeleteSnapshotsOption.IncludeSnapshots);
        }

        protected override async Task<byte[]> GetBinaryDataInternalAsync(ProductAttachmentEntity attachment)
        {
            if (string.IsNullOrWhiteSpace(attachment.StorageObjectKey))
            {
                throw new InvalidOperationException("StorageObjectKey is missing for Azure attachment.");
            }

            var blobClient = _blobContainerClient.GetBlobClient(attachment.StorageObjectKey);

            // Checked first so a missing blob gives a clear error instead of a storage exception
            // from the download.
            if (!await blobClient.ExistsAsync())
            {
                throw new InvalidOperationException("Azure blob was not found.");
            }

            await using var ms = new MemoryStream();
            await blobClient.DownloadToAsync(ms);

            var data = ms.ToArray();
            // A zero-length blob is treated as a failed read, so callers never receive an empty
            // array.
            if (data.Length == 0)
            {
                throw new InvalidOperationException("Azure blob is empty.");
            }

            return data;
        }

        private static string BuildObjectKey(int productId, string fileName)
        {
            // A blank name falls back to "file", e.g. product 7 gives "pa/7/{unique id}/file".
            var safeFileName = string.IsNullOrWhiteSpace(fileName) ? "file" : fileName.Trim();
            // The N format writes the GUID as 32 hex digits without hyphens.
            return $"pa/{productId}/{Guid.NewGuid():N}/{safeFileName}";
        }

        private static string ResolveContentType(string extension)
        {
            // Normalizes before matching: " .PDF " becomes ".pdf" and maps to application/pdf,
            // while "pdf" without a dot or a null extension falls through to
            // application/octet-stream.
            extension = extension?.Trim().ToLowerInvariant();

            return extension switch
            {
                ".pdf" => "application/pdf",
                ".doc" => "application/msword",
                ".docx" => "application/vnd.openxmlformats-officedocument.wordprocessingml.document",
                ".xls" => "application/vnd.ms-excel",
                ".xlsx" => "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
                ".ppt" => "application/vnd.ms-powerpoint",
                ".pptx" => "application/vnd.openxmlformats-officedocument.presentationml.presentation",
                ".txt" => "text/plain",
                ".rtf" => "application/rtf",
                ".odt" => "application/vnd.oasis.opendocument.text",
                ".ods" => "application/vnd.oasis.opendocument.spreadsheet",
                ".odp" => "application/vnd.oasis.opendocument.presentation",
                _ => "application/octet-stream"
            };
        }
    }
}
