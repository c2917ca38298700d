using Fendalia.Plugin.Shipping.PPL.Core.Domain;
using Nop.Data.Mapping;

namespace Fendalia.Plugin.Shipping.PPL.Infrastructure.Data.Mapping
{
    /// <summary>
    /// Represents compatibility plugin object
    /// </summary>
    public sealed class DataObjectNameCompatibility : INameCompatibility
    {
        /// <summary>
        /// Gets a table name compatibility
        /// </summary>
        public Dictionary<Type, string> TableNames => new()
        {
            [typeof(PPLShipment)] = PPLDefaults.PPLShipmentCustomName,
            [typeof(PPLShipmentEvent)] = PPLDefaults.PPLShipmentEventCustomName,
            [typeof(PPLShippingOption)] = PPLDefaults.PPLShippingOptionCustomName
        };

        /// <summary>
        /// Gets a column name compatibility
        /// </summary>
        public Dictionary<(Type, string), string> ColumnName => new()
        {
        };
    }
}
