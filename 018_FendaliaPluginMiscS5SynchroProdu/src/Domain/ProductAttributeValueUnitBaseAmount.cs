/*
 * Stores an amount per basic unit for one ProductAttributeValue, found by its integer ID.
 */
using Nop.Core;

namespace Fendalia.Plugin.Misc.S5SynchroProduct.Domain;

public class ProductAttributeValueUnitBaseAmount : BaseEntity
{
    public int ProductAttributeValueID { get; set; }
    public decimal AmountPerBasicUnit { get; set; }
}
