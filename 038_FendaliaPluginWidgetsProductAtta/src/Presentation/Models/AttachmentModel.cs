/*
 * Single row of the public attachment list, including the file's raw bytes.
 */
namespace Fendalia.Plugin.Widgets.ProductAttachments.Presentation.Models
{
    public class AttachmentModel
    {
        public int Id { get; set; }
        public string? FileName { get; set; }
        public string? Description { get; set; }
        public byte[]? BinaryData { get; set; }
    }
}
