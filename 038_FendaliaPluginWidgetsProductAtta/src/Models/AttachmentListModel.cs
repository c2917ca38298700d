/*
 * Groups attachment models under one product ID; the list defaults to an empty collection.
 */
namespace Fendalia.Plugin.Widgets.ProductAttachments.Models;
public class AttachmentListModel
{
    public int ProductId { get; set; }
    public List<AttachmentModel> Attachments { get; set; } = [];
}
