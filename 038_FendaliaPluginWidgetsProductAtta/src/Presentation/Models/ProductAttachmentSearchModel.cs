/*
 * Admin search criteria that add a product id to the base paging fields.
 */
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace Fendalia.Plugin.Widgets.ProductAttachments.Presentation.Models
{
    public record ProductAttachmentSearchModel : BaseSearchModel
    {
        public int ProductId { get; set; }
    }
}
