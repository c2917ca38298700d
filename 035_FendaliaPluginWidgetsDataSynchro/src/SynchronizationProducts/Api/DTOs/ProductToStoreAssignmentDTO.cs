namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationProducts.Api.DTOs;

/// <summary>
/// Represents a data transfer object (DTO) that defines the mapping between a product and a store.
/// </summary>
public class ProductToStoreAssignmentDTO
{
    /// <summary>
    /// Gets or sets the unique identifier of the product.
    /// </summary>
    public string? ProductId { get; set; }

    /// <summary>
    /// Gets or sets the unique identifier of the store associated with the product.
    /// </summary>
    public string? StoreId { get; set; }
}
