using System;

namespace Fendalia.Plugin.Widgets.ProductAttachments.DTOs
{
    /// <summary>
    /// Entita s informacemi o dokumentach k produktu ichni binarnimi daty
    /// Vyuziti jako DTO pro export/import dokumentu
    /// </summary>
    public sealed class ProductDocumentDTO
    {
        /// <summary>
        /// Identifier of the document itself, separate from the product id.
        /// </summary>
        public Guid FileID { get; set; }
        public byte[] FileImage { get; set; }
        public string FileName { get; set; }
        public string FileExtension { get; set; }
        public int NopProductID { get; set; }
        /// <summary>
        /// Nullable; null means the document has no external identifier.
        /// </summary>
        public Guid? ExternalID { get; set; }
        public string Description { get; set; }
    }
}
