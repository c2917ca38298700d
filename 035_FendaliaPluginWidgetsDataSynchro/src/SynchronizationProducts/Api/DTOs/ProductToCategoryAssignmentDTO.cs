namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationProducts.Api.DTOs;

/// <summary>
/// Represents a data transfer object (DTO) that defines the mapping between a product and a category.
/// </summary>
public class ProductToCategoryAssignmentDTO
{
    /// <summary>
    /// Gets or sets the unique identifier of the product.
    /// </summary>
    public string? ProductId { get; set; }
    
    /// <summary>
    /// Gets or sets the unique identifier of the category to which this product belongs.
    /// </summary>
    public string? CategoryId { get; set; }
}
