/*
 * Contract that resolves a zone query to a zone resolution, with optional cancellation.
 */
using Fendalia.Plugin.Shipping.Geis.Models;

namespace Fendalia.Plugin.Shipping.Geis.Helpers
{
    public interface IZoneResolver
    {
        Task<ZoneResolution> ResolveAsync(ZoneQuery query, CancellationToken ct = default);
    }
}
