using System;
using System.Collections.Generic;
using Fendalia.Plugin.Shipping.Packeta.Domain;
using Nop.Data.Mapping;

namespace Fendalia.Plugin.Shipping.Packeta.Data;

/// <summary>
///     Mapování názvů tabulek entit pluginu.
/// </summary>
public sealed class DataObjectNameCompatibility : INameCompatibility
{
    /// <summary>
    ///     Názvy tabulek
    /// </summary>
    public Dictionary<Type, string> TableNames => new()
    {
        { typeof(PacketaShipment), PacketaDefaults.PacketaShipmentCustomName },
        { typeof(PacketaShipmentEvent), PacketaDefaults.PacketaShipmentEventCustomName },
        { typeof(PacketaShippingOption), PacketaDefaults.PacketaShippingOptionCustomName }
    };

    /// <summary>
    ///     Názvy sloupců
    /// </summary>
    public Dictionary<(Type, string), string> ColumnName => new();
}
