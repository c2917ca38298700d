/*
 * Paged list of product attachment models, built on the nopCommerce base paged list model.
 */
using Nop.Web.Framework.Models;

namespace Fendalia.Plugin.Widgets.ProductAttachments.Models;

public record ProductAttachmentListModel : BasePagedListModel<ProductAttachmentModel>
{
}
