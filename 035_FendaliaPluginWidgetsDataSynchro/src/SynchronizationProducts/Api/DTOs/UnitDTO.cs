namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationProducts.Api.DTOs;

/// <summary>
/// Represents a data transfer object describing a unit of a product.
/// </summary>
public sealed class UnitDTO
{
    /// <summary>
    /// Gets or sets the ProductId value.
    /// </summary>
    public string? ProductId { get; set; }

    /// <summary>
    /// Gets or sets the name of the unit associated with this instance.
    /// </summary>
    public string? UnitName { get; set; }

    /// <summary>
    /// Gets or sets the fixed quantity for the unit. 
    /// </summary>
    /// <remarks>
    /// A null value typically indicates that no fixed quantity is applicable or that the quantity is determined by other means.
    /// When null, it should be condidered as 0.
    /// </remarks>
    public decimal? UnitFixedQuantity { get; set; }
    
    /// <summary>
    /// Gets or sets the amount of the product per basic unit.
    /// </summary>
    /// <remarks>
    /// The amount specified should be non-negative and reflect the quantity of goods represented by a single
    /// basic unit. When null, it should be condidered as 1.
    /// </remarks>
    public decimal? AmountPerBasicUnit { get; set; }
}
