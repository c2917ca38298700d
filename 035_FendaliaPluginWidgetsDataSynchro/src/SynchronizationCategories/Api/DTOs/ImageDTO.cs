/*
 * Carries one image file from the external API: identifier, raw bytes, file name and extension.
 */
namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCategories.Api.DTOs
{
    public sealed class ImageDTO
    {
        public string FileID { get; set; }
        public byte[] FileImage { get; set; }
        public string FileName { get; set; }
        public string FileExtension { get; set; }
    }
}
