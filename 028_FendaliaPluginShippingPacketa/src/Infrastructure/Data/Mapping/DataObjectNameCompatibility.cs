/*
 * Maps the three plugin entity types to custom table names from PacketaDefaults, so the data layer
 * uses those names instead of ones derived from the types. No column names are overridden, and
 * each read of either property builds a new dictionary.
 */
using System;
using System.Collections.Generic;
using Nop.Data.Mapping;
using Fendalia.Plugin.Shipping.Packeta.Core.Domain;

namespace Fendalia.Plugin.Shipping.Packeta.Infrastructure.Data.Mapping;

public sealed class DataObjectNameCompatibility : INameCompatibility
{
    public Dictionary<Type, string> TableNames => new()
    {
        { typeof(PacketaShipment), PacketaDefaults.PacketaShipmentCustomName },
        { typeof(PacketaShipmentEvent), PacketaDefaults.PacketaShipmentEventCustomName },
        { typeof(PacketaShippingOption), PacketaDefaults.PacketaShippingOptionCustomName }
    };

    public Dictionary<(Type, string), string> ColumnName => new();
}
