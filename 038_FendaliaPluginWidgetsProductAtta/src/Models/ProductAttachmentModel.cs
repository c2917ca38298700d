using Nop.Web.Framework.Models;

namespace Fendalia.Plugin.Widgets.ProductAttachments.Models;

/// <summary>
/// Grid row for one attachment, copied field by field from the entity in the paged listing.
/// </summary>
public record ProductAttachmentModel : BaseNopModel
{
    /// <summary>
    /// Gets or sets the product attachment ID
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// Gets or sets the product ID
    /// </summary>
    public int ProductID { get; set; }

    /// <summary>
    /// Gets or sets the external ID of the product attachment
    /// </summary>
    public string ExternalID { get; set; }

    /// <summary>
    /// Gets or sets the file name of the product attachment
    /// </summary>
    public string FileName { get; set; }

    /// <summary>
    /// Gets or sets the binary data of the product attachment
    /// </summary>
    public byte[] BinaryData { get; set; }

    /// <summary>
    /// Gets or sets the display order of the product attachment
    /// </summary>
    public int DisplayOrder { get; set; }

    /// <summary>
    /// Gets or sets the description of the product attachment
    /// </summary>
    public string Description { get; set; }

    /// <summary>
    /// Gets or sets the file extension of the product attachment
    /// </summary>
    public string Extension { get; set; }

    /// <summary>
    /// Gets or sets the creation date of the product attachment
    /// </summary>
    public DateTime CreatedDate { get; set; }
}
