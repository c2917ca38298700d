/*
 * Admin-side record for one product attachment, carrying the owning product id, external id, file
 * name and extension, raw bytes, display order, description and creation time.
 */
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace Fendalia.Plugin.Widgets.ProductAttachments.Presentation.Models
{
    public record ProductAttachmentModel : BaseNopModel
    {
        public int Id { get; set; }
        public int ProductID { get; set; }
        public string? ExternalID { get; set; }
        public string? FileName { get; set; }
        public byte[]? BinaryData { get; set; }
        public int DisplayOrder { get; set; }
        public string? Description { get; set; }
        public string? Extension { get; set; }
        public DateTime CreatedDate { get; set; }
    }
}
