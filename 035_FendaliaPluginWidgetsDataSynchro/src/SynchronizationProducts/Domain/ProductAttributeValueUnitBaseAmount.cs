using Nop.Core;
using Nop.Data.Mapping;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationProducts.Domain
{
    /// <summary>
    /// Represents a relationship between a ProductAttributeValue and its unit measures.
    /// </summary>
    public class ProductAttributeValueUnitBaseAmount : BaseEntity
    {
        /// <summary>
        /// Gets or sets the identifier of the associated ProductAttributeValue.
        /// </summary>
        public int ProductAttributeValueID { get; set; }

        /// <summary>
        /// Gets or sets the amount per basic unit for the ProductAttributeValue.
        /// </summary>
        public decimal AmountPerBasicUnit { get; set; }
    }
}
