/*
 * Contract that returns the route tables valid on a given date.
 */
using GServiceProd;

namespace Fendalia.Plugin.Shipping.Geis.Interfaces;

public interface IRouteTableProvider
{
    Task<IReadOnlyList<RouteTable>> GetAsync(DateTime validDate, CancellationToken ct = default);
}
