/*
 * Groups the documents and images sent for one product, keyed by that product's external
 * identifier.
 */
using System.ComponentModel.DataAnnotations;
using Fendalia.Plugin.Widgets.ProductAttachments.DTOs;

namespace Fendalia.Plugin.Misc.S5SynchroProduct.DTOs;

public sealed class ProductFileDTO
{
    /// <summary>
    /// A Guid here, while ProductExtender stores the external identifier as a string.
    /// </summary>
    [Required]
    public Guid ExternalERPID { get; set; }
    public IEnumerable<ProductDocumentDTO> ProductFiles { get; set; }
    public IEnumerable<ImageDTO> ProductImages { get; set; }

    /// <summary>
    /// Both collections start empty, so a body that omits them reads as empty lists.
    /// </summary>
    public ProductFileDTO()
    {
        ProductFiles = new List<ProductDocumentDTO>();
        ProductImages = new List<ImageDTO>();
    }
}
