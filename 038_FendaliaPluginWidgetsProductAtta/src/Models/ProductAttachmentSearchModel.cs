using Nop.Web.Framework.Models;

namespace Fendalia.Plugin.Widgets.ProductAttachments.Models;
/// <summary>
/// Search filter for the admin attachment grid, limited to one product.
/// </summary>
public record ProductAttachmentSearchModel : BaseSearchModel
{
    /// <summary>
    /// Gets or sets the product ID to filter attachments
    /// </summary>
    public int ProductId { get; set; }
}
