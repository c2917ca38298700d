/*
 * Paged admin grid result whose rows are ProductAttachmentModel records.
 */
using Nop.Web.Framework.Models;

namespace Fendalia.Plugin.Widgets.ProductAttachments.Presentation.Models
{
    public record ProductAttachmentListModel : BasePagedListModel<ProductAttachmentModel>
    {
    }
}
