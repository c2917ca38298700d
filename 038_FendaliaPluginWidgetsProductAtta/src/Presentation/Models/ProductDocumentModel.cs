/*
 * Document data keyed by a Guid file id, holding raw file bytes, name, extension, a product id and
 * an optional external Guid and description.
 */
namespace Fendalia.Plugin.Widgets.ProductAttachments.Presentation.Models
{
    public sealed class ProductDocumentModel
    {
        public Guid FileID { get; set; }
        public byte[]? FileImage { get; set; }
        public string? FileName { get; set; }
        public string? FileExtension { get; set; }
        public int NopProductID { get; set; }
        public Guid? ExternalID { get; set; }
        public string? Description { get; set; }
    }
}
