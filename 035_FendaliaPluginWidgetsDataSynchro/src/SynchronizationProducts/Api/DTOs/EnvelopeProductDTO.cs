namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationProducts.Api.DTOs;

/// <summary>
/// Represents a data transfer object (DTO) containing a collection of products to be processed.
/// </summary>
/// <remarks>
/// The Envelope class is typically used to encapsulate multiple ProductDTO instances for operations
/// such as synchronization, batch processing, or data exchange between systems.
/// </remarks>
public sealed class EnvelopeProductDTO
{
    /// <summary>
    /// Gets or sets the collection of products associated with this instance.
    /// </summary>
    public List<ProductDTO> Products { get; set; } = new ();
    /// <summary>
    /// Gets or sets the collection of product units associated with the product.
    /// </summary>
    public List<UnitDTO> Units { get; set; } = new();
    
    /// <summary>
    /// Gets or sets the collection of product IDs and their corresponding category assignments.
    /// </summary>
    public List<ProductToCategoryAssignmentDTO> Categories { get; set; } = new();

    /// <summary>
    /// Gets or sets the collection of product IDs and their corresponding store assignments.
    /// </summary>
    public List<ProductToStoreAssignmentDTO> Stores { get; set; } = new();
}
