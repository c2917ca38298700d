/*
 * Contract that maps depots, route or destination to a Geis zone, or returns null. It also
 * resolves a depot from a postcode.
 */
using Fendalia.Plugin.Shipping.Geis.Models.Enums;

namespace Fendalia.Plugin.Shipping.Geis.Interfaces;

public interface IZoneMapService
{
    Task<GeisZone?> TryMapAsync(
        string? originDepot,
        string? destDepot,
        string? route,
        string? destCountryIso2,
        string? destZip,
        CancellationToken ct = default);

    string? TryResolveDepotByZip(string? countryIso2, string? zip);
}
