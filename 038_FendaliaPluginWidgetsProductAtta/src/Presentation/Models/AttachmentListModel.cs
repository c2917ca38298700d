/*
 * View model for the public attachment list; Attachments starts empty rather than null.
 */
namespace Fendalia.Plugin.Widgets.ProductAttachments.Presentation.Models
{
    public class AttachmentListModel
    {
        public int ProductId { get; set; }
        public List<AttachmentModel> Attachments { get; set; } = new();
    }
}
