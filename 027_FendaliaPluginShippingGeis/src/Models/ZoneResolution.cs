/*
 * Immutable record of a resolved zone, its source, optional codes and confidence.
 */
using Fendalia.Plugin.Shipping.Geis.Models.Enums;

namespace Fendalia.Plugin.Shipping.Geis.Models;

/// <summary>
/// Unset DepCode and Route stay null; Confidence defaults to 1.0.
/// </summary>
public sealed record ZoneResolution(
    GeisZone    Zone,
    ZoneSource  Source,
    string?     DepCode    = null,
    string?     Route      = null,
    double      Confidence = 1.0);
