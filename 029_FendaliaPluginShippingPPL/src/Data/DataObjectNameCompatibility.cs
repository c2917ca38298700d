/*
 * Maps the three PPL entity types to custom table names from PPLDefaults, and supplies an empty
 * column map that leaves every column under its default name. A new dictionary is built on each
 * read.
 */
using System;
using System.Collections.Generic;
using Nop.Data.Mapping;
using Fendalia.Plugin.Shipping.PPL.Domain;

namespace Fendalia.Plugin.Shipping.PPL.Data;

public sealed class DataObjectNameCompatibility : INameCompatibility
{
    public Dictionary<Type, string> TableNames => new Dictionary<Type, string>
    {
        { typeof(PPLShipment), PPLDefaults.PPLShipmentCustomName },
        { typeof(PPLShipmentEvent), PPLDefaults.PPLShipmentEventCustomName },
        { typeof(PPLShippingOption), PPLDefaults.PPLShippingOptionCustomName },
    };

    public Dictionary<(Type type, string columnName), string> ColumnName =>
        new Dictionary<(Type type, string columnName), string>()
        {
        };
}
