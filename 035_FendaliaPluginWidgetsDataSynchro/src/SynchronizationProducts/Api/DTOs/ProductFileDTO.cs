using System.ComponentModel.DataAnnotations;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationProducts.Api.DTOs;

/// <summary>
/// Represents a data transfer object for mapping ExternalERPID with product images.
/// </summary>
public sealed class ProductFileDTO
{
    /// <summary>
    /// Gets or sets the external ERP identifier associated with the entity.
    /// </summary>
    [Required] 
    public string? ExternalERPID { get; set; }

    /// <summary>
    /// Gets or sets a collection of image data transfer objects associated with the product.
    /// </summary>
    public IEnumerable<ImageDTO>? ProductImages { get; set; }

    /// <summary>
    /// Initializes a new instance of the ProductFileDTO class.
    /// </summary>
    /// <remarks>This constructor sets the ProductImages property to an empty list of ImageDTO objects, 
    /// ensuring that it is not null by default. Use this constructor when creating a new 
    /// ProductFileDTO instance to represent a product with no associated images.</remarks>
    public ProductFileDTO()
    {
        // Starts as an empty list so a new instance has no images rather than null; a deserializer
        // can still set it to null.
        ProductImages = new List<ImageDTO>();
    }
}
