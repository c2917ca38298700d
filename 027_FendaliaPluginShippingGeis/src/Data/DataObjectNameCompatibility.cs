/*
 * Tells the nopCommerce data layer to store the three Geis entities under custom table names;
 * column names keep their default mapping because the column dictionary is left empty.
 */
using System;
using System.Collections.Generic;
using Fendalia.Plugin.Shipping.Geis.Domain;
using Nop.Data;
using Nop.Data.Mapping;

namespace Fendalia.Plugin.Shipping.Geis.Data;

public sealed class DataObjectNameCompatibility : INameCompatibility
{
    public Dictionary<Type, string> TableNames =>
        new()
        {
            [typeof(GeisShipment)] = GeisDefaults.GeisShipmentCustomName,
            [typeof(GeisShipmentEvent)] = GeisDefaults.GeisShipmentEventCustomName,
            [typeof(GeisShippingOption)] = GeisDefaults.GeisShippingOptionCustomName,
        };

    public Dictionary<(Type, string), string> ColumnName => new();
}
