/*
 * Transfer object for one image file: an identifier, its raw bytes, its name and its extension,
 * all of them optional.
 */
namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationProducts.Api.DTOs
{
    public sealed class ImageDTO
    {
        public string? FileID { get; set; }

        public byte[]? FileImage { get; set; }

        public string? FileName { get; set; }

        public string? FileExtension { get; set; }
    }
}
