/*
 * Immutable origin and destination country and postal code used to query a zone.
 */
namespace Fendalia.Plugin.Shipping.Geis.Models;

public sealed record ZoneQuery(
    string OriginCountryIso2,
    string OriginZip,
    string DestCountryIso2,
    string DestZip,
    int    DistributionChannel = 2,
    bool   OfflineOnly         = false);
