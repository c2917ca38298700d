using System.Data.Common;
using Nop.Data.Mapping;
using Fendalia.Plugin.Shipping.DPD.Core.Domain;
using Fendalia.Plugin.Shipping.DPD;

namespace Fendalia.Plugin.Shipping.DPD.Infrastructure.Data.Mappings;

/// <summary>
/// A class that contains name compatibility records based on the difference in names between the data model and the database
/// </summary>
public sealed class DataObjectNameCompatibility : INameCompatibility
{
    /// <summary>
    /// Gets the table names; key is type, value is the table name
    /// </summary>
    public Dictionary<Type, string> TableNames => new()
    {
        { typeof(DPDShipment), DPDDefaults.DPDShipmentCustomName },
        { typeof(DPDShipmentEvent), DPDDefaults.DPDShipmentEventCustomName },
        { typeof(DPDShippingOption), DPDDefaults.DPDShippingOptionCustomName },
    };

    /// <summary>
    /// Gets the column names; key is a pair of a type and a property name, value is the column name
    /// </summary>
    public Dictionary<(Type, string), string> ColumnName => new();
}
