using Fendalia.Plugin.Shipping.Geis.Interfaces;
using Fendalia.Plugin.Shipping.Geis.Models.Enums;

namespace Fendalia.Plugin.Shipping.Geis.Services;

/// <summary>
/// Offline map of the Czech Geis depots: each depot serves a range of postcodes and lies in a
/// west-to-east band; the zone grows with the number of bands between the origin and destination
/// depots (same band Z1, next band Z2, two bands Z3, further Z4).
/// </summary>
public class InMemoryZoneMapService : IZoneMapService
{
    private sealed record Depot(string Code, int ZipFrom, int ZipTo, int Band);

    private static readonly Depot[] CzDepots =
    [
        new("PLZ", 30000, 36999, 0),
        new("PRG", 10000, 29999, 1),
        new("CBU", 37000, 39999, 1),
        new("UST", 40000, 45999, 1),
        new("LIB", 46000, 49999, 2),
        new("HKR", 50000, 57999, 2),
        new("JIH", 58000, 59999, 2),
        new("BRN", 60000, 69999, 3),
        new("OLO", 77000, 79999, 3),
        new("OVA", 70000, 76999, 4)
    ];

    public Task<GeisZone?> TryMapAsync(string? originDepot, string? destDepot, string? route,
        string? destCountryIso2, string? destZip, CancellationToken ct = default)
    {
        var origin = CzDepots.FirstOrDefault(d => d.Code.Equals(originDepot, StringComparison.OrdinalIgnoreCase));
        var dest = CzDepots.FirstOrDefault(d => d.Code.Equals(destDepot, StringComparison.OrdinalIgnoreCase));
        if (origin == null || dest == null)
            return Task.FromResult<GeisZone?>(null);

        var zone = Math.Abs(origin.Band - dest.Band) switch
        {
            0 => GeisZone.Z1,
            1 => GeisZone.Z2,
            2 => GeisZone.Z3,
            _ => GeisZone.Z4
        };
        return Task.FromResult<GeisZone?>(zone);
    }

    public string? TryResolveDepotByZip(string? countryIso2, string? zip)
    {
        if (!string.Equals(countryIso2, "CZ", StringComparison.OrdinalIgnoreCase) || string.IsNullOrWhiteSpace(zip))
            return null;
        if (!int.TryParse(new string(zip.Where(char.IsDigit).ToArray()), out var number))
            return null;

        return CzDepots.FirstOrDefault(d => number >= d.ZipFrom && number <= d.ZipTo)?.Code;
    }
}
