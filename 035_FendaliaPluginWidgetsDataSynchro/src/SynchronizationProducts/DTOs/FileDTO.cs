/*
 * Carries one attached file: its id, raw bytes, name and extension, plus the object type and
 * attachment type it belongs to.
 */
namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationProducts.DTOs
{
    public class FileDTO
    {
        public string? FileID { get; set; }

        public byte[]? FileImage { get; set; }

        public string? FileName { get; set; }

        public string? ObjectTypeName { get; set; }

        public string? AttachmanetTypeId { get; set; }

        public string? FileExtension { get; set; }

    }
}
