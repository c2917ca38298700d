/*
 * Resolves the Geis price zone for a route between two country and postal-code pairs, trying
 * sources in order: memory cache, the carrier's SOAP delivery-routing call, the route table for
 * the current date, offline depot mapping, country-only mapping, and a fixed Z2 guess. Each
 * resolution carries its source and a confidence from 1.0 down to 0.3 and is cached for 12, 6 or 3
 * hours depending on the source. The SOAP and route-table steps turn their depot and route into a
 * zone through the same zone map as the offline steps.
 */
using Fendalia.Plugin.Shipping.Geis.Interfaces;
using Fendalia.Plugin.Shipping.Geis.Models;
using Fendalia.Plugin.Shipping.Geis.Models.Enums;
using Microsoft.Extensions.Caching.Memory;

namespace Fendalia.Plugin.Shipping.Geis.Helpers;

public sealed class ZoneResolver : IZoneResolver
{
    private readonly IGeisSoapApiService _soap;
    private readonly IRouteTableProvider _routeTable;
    private readonly IZoneMapService     _map;
    private readonly IMemoryCache        _cache;

    public ZoneResolver(IGeisSoapApiService soap,
        IRouteTableProvider routeTable,
        IZoneMapService map,
        IMemoryCache cache)
    {
        _soap       = soap;
        _routeTable = routeTable;
        _map        = map;
        _cache      = cache;
    }

    /// <summary>
    /// Cache hits return at once; only non-null resolutions are stored, so failed lookups are
    /// retried on the next call.
    /// </summary>
    public async Task<ZoneResolution> ResolveAsync(ZoneQuery q, CancellationToken ct = default)
    {
        // 0) memory cache
        var cacheKey = $"geis:zone:{q.OriginCountryIso2}:{Norm(q.OriginZip)}:{q.DestCountryIso2}:{Norm(q.DestZip)}:{q.DistributionChannel}";
        // The key uses normalized postal codes, so "75 002" and "75002" share an entry, while
        // country codes go in as given.
        if (_cache.TryGetValue<ZoneResolution>(cacheKey, out var cached))
            return cached!;

        // 1) SOAP
        if (!q.OfflineOnly)
        {
            // Skipped when OfflineOnly is set, which leaves only the map-based steps and the
            // heuristic.
            var soapRoute = await TrySoapAsync(q, ct);
            if (soapRoute is not null)
            {
                _cache.Set(cacheKey, soapRoute, TimeSpan.FromHours(12));
                return soapRoute;
            }
        
            // selhal SOAP → fallback na RouteTable
            var rt = await TryRouteTableAsync(q, ct);
            if (rt is not null)
            {
                _cache.Set(cacheKey, rt, TimeSpan.FromHours(12));
                return rt;
            }
        }

        // 2) Offline mapping (CZ depots)
        var originDepot = q.OriginCountryIso2.Equals("CZ", StringComparison.OrdinalIgnoreCase)
            ? _map.TryResolveDepotByZip("CZ", q.OriginZip)
            : null;

        // Depots are looked up by postal code only for Czech addresses; other countries pass null
        // and rely on country and postal code in TryMapAsync.
        var destDepot = q.DestCountryIso2.Equals("CZ", StringComparison.OrdinalIgnoreCase)
            ? _map.TryResolveDepotByZip("CZ", q.DestZip)
            : null;

        var mapped = await _map.TryMapAsync(originDepot, destDepot, route: null, q.DestCountryIso2, Norm(q.DestZip), ct);
        if (mapped is not null)
        {
            // Confidence is 0.7 for depot-based mapping and 0.6 for country-only mapping below;
            // both are cached for 6 hours.
            var res = new ZoneResolution(mapped.Value, ZoneSource.CustomMap, null, null, 0.7);
            _cache.Set(cacheKey, res, TimeSpan.FromHours(6));
            return res;
        }

        // country-only mapping (bez CZ depotů – např. EU)
        var mapped2 = await _map.TryMapAsync(null, null, null, q.DestCountryIso2, Norm(q.DestZip), ct);
        if (mapped2 is not null)
        {
            var res = new ZoneResolution(mapped2.Value, ZoneSource.CustomMap, null, null, 0.6);
            _cache.Set(cacheKey, res, TimeSpan.FromHours(6));
            return res;
        }

        // 3) last-resort heuristic (never “undefined” from user perspective)
        var heur = new ZoneResolution(GeisZone.Z2, ZoneSource.HeuristicDefault, null, null, 0.3);
        // The Z2 guess, with confidence 0.3, is cached for 3 hours, the shortest lifetime used
        // here.
        _cache.Set(cacheKey, heur, TimeSpan.FromHours(3));
        return heur;
    }

    /// <summary>
    /// Asks the delivery-routing service for the destination depot and route, fills a missing Czech
    /// destination depot from offline data, and maps the result to a zone with confidence 1.0. A
    /// missing response, no depot and no route, or any exception returns null, sending the caller
    /// on to the route table.
    /// </summary>
    private async Task<ZoneResolution?> TrySoapAsync(ZoneQuery q, CancellationToken ct)
    {
        try
        {
            var req = new GServiceProd.DeliveryRoutingRequest
            {
                CountryIn = q.OriginCountryIso2,
                ZipCodeIn = Norm(q.OriginZip),
                CountryOut = q.DestCountryIso2,
                ZipCodeOut = Norm(q.DestZip),
                DistributionChannel = q.DistributionChannel
            };

            var resp = await _soap.DeliveryRoutingAsync(req, ct);
            if (resp is null) return null;

            // SOAP vrací destDepot/route
            var destDepot = string.IsNullOrWhiteSpace(resp.DepCode) ? null : resp.DepCode;
            var route = string.IsNullOrWhiteSpace(resp.DeliveryRoute) ? null : resp.DeliveryRoute;

            // doplnění destDepot z offline dat pro CZ
            if (destDepot is null && string.Equals(q.DestCountryIso2, "CZ", StringComparison.OrdinalIgnoreCase))
                destDepot = _map.TryResolveDepotByZip("CZ", q.DestZip);

            // origin depot (pokud CZ)
            string? originDepot = null;
            if (string.Equals(q.OriginCountryIso2, "CZ", StringComparison.OrdinalIgnoreCase))
                originDepot = _map.TryResolveDepotByZip("CZ", q.OriginZip);

            // pokud nemáme ani destDepot ani route → SOAP je v praxi nepoužitelný
            if (destDepot is null && route is null)
                return null;

            var mapped = await _map.TryMapAsync(originDepot, destDepot, route, q.DestCountryIso2, Norm(q.DestZip), ct);
            // If the map cannot place the depot or route, Z2 is used while the result still
            // reports the SOAP source.
            var z = mapped ?? GeisZone.Z2;

            return new ZoneResolution(z, ZoneSource.SoapDeliveryRouting, destDepot, route, 1.0);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Takes the first route-table entry for today's UTC date whose distribution channel and
    /// destination country match and whose postal-code range holds the destination, then maps its
    /// depot and route like the SOAP path, with confidence 0.8. No match or any exception returns
    /// null.
    /// </summary>
    private async Task<ZoneResolution?> TryRouteTableAsync(ZoneQuery q, CancellationToken ct)
    {
        try
        {
            // Tabulka tras pro aktuální den (UTC).
            var allRoutes = await _routeTable.GetAsync(DateTime.UtcNow.Date, ct);

            var zip = Norm(q.DestZip);

            var candidate = allRoutes
                .Where(r => r.DistributionChannel == q.DistributionChannel &&
                            string.Equals(r.Country, q.DestCountryIso2, StringComparison.OrdinalIgnoreCase))
                .FirstOrDefault(r => IsInZipRange(zip, r.ZipCodes));

            if (candidate is null)
                return null;

            string? destDepot = !string.IsNullOrWhiteSpace(candidate.Depot) ? candidate.Depot : null;
            string? route     = !string.IsNullOrWhiteSpace(candidate.Route) ? candidate.Route : null;

            // doplnění destDepot z offline dat pro CZ
            if (destDepot is null && string.Equals(q.DestCountryIso2, "CZ", StringComparison.OrdinalIgnoreCase))
                destDepot = _map.TryResolveDepotByZip("CZ", q.DestZip);

            // origin depot (pokud CZ)
            string? originDepot = null;
            if (string.Equals(q.OriginCountryIso2, "CZ", StringComparison.OrdinalIgnoreCase))
                originDepot = _map.TryResolveDepotByZip("CZ", q.OriginZip);

            var mapped = await _map.TryMapAsync(originDepot, destDepot, route, q.DestCountryIso2, zip, ct);
            // Z2 again stands in when no zone mapping exists.
            var z = mapped ?? GeisZone.Z2;

            return new ZoneResolution(z, ZoneSource.RouteTable, destDepot, route, 0.8);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Keeps only letters and digits, and turns null or blank into an empty string.
    /// </summary>
    private static string Norm(string? s)
        => string.IsNullOrWhiteSpace(s)
            ? ""
            : new string(s.Where(char.IsLetterOrDigit).ToArray()); // např. "75 002" → "75002"

    /// <summary>
    /// Compares numerically, e.g. 75002 against range 75000–75999 matches; a null range or any
    /// value that does not parse fails the check.
    /// </summary>
    private static bool IsInZipRange(string zip, GServiceProd.ZipCodes range)
    {
        if (range is null) return false;
        if (!TryInt(zip, out var z)) return false; // UK postcode unsupported

        if (!TryInt(range.ZipCodeFrom, out var from)) return false;
        if (!TryInt(range.ZipCodeTo,   out var to)) return false;

        return z >= from && z <= to;
    }


    /// <summary>
    /// Keeps only digits before parsing, so letters are dropped, and returns false for blank input
    /// or a digit string too long for an int.
    /// </summary>
    private static bool TryInt(string? s, out int n)
    {
        n = 0;
        if (string.IsNullOrWhiteSpace(s)) return false;
        // ponech jen číslice (např. "75 002" -> "75002")
        return int.TryParse(new string(s.Where(char.IsDigit).ToArray()), System.Globalization.NumberStyles.Integer,
            System.Globalization.CultureInfo.InvariantCulture, out n);
    }
}
