namespace Fendalia.Plugin.Shipping.Geis.Models.Enums;

/// <summary>
/// Ζώνη αποστολής.
/// </summary>
public enum GeisZone
{
    /// <summary>
    /// Zero, the default value, means no zone was determined.
    /// </summary>
    Unknown = 0,

    Z1 = 1,

    Z2 = 2,

    Z3 = 3,

    Z4 = 4
}

/// <summary>
/// Πηγή προσδιορισμού της ζώνης.
/// </summary>
public enum ZoneSource
{
    /// <summary>
    /// How the zone was found; HeuristicDefault is a fallback guess, not carrier data.
    /// </summary>
    SoapDeliveryRouting,

    RouteTable,

    CustomMap,

    HeuristicDefault
}
