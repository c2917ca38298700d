using System;
using System.Collections.Generic;
using Fendalia.Nop.Shipping.Core.Enums;

namespace Fendalia.Plugin.Shipping.Geis.Helpers;

public static class GeisStatusMapper
{
    /// <summary>
    /// The code table is empty, so every lookup by code misses and mapping always falls through to
    /// the name text.
    /// </summary>
    static readonly Dictionary<string, PickupStatus> _map = new(StringComparer.OrdinalIgnoreCase)
    {
    };

    public static PickupStatus Map(string statusCode, string statusName)
    {
        // 1) zkus podle kódu
        if (!string.IsNullOrWhiteSpace(statusCode) &&
            _map.TryGetValue(statusCode, out var byCode))
            return byCode;

        // 2) fallback podle textu
        if (!string.IsNullOrWhiteSpace(statusName))
        {
            // Checks run in order and the first match wins, so a name containing both "doruč" and
            // "převzat" (delivered and taken over) maps to Delivered.
            var n = statusName.ToLowerInvariant();

            if (n.Contains("převzat") || n.Contains("delivered"))
                return PickupStatus.Delivered;

            if (n.Contains("doruč") || n.Contains("on delivery") || n.Contains("out for"))
                return PickupStatus.OnDelivery;

            if (n.Contains("výdej") || n.Contains("pickup"))
                return PickupStatus.Pickup;
        }

        // Blank code and blank name, or text matching nothing, give Unknown.
        return PickupStatus.Unknown;
    }
}
