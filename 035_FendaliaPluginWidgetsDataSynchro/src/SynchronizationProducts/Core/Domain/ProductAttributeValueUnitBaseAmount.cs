/*
 * Entity that stores a per-basic-unit amount for one product attribute value.
 */
using Nop.Core;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationProducts.Core.Domain;

public class ProductAttributeValueUnitBaseAmount : BaseEntity
{
    public int ProductAttributeValueID { get; set; }
    public decimal AmountPerBasicUnit { get; set; }
}
