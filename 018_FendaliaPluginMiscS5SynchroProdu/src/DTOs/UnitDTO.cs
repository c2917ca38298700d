/*
 * Describes one unit of measure for a product: name, fixed quantity and amount per basic unit.
 */
namespace Fendalia.Plugin.Misc.S5SynchroProduct.DTOs;

public sealed class UnitDTO
{
    public Guid ProductId { get; set; }
    public string UnitName { get; set; } 
    public decimal UnitFixedQuantity { get; set; }
    public decimal AmountPerBasicUnit { get; set; }
}
