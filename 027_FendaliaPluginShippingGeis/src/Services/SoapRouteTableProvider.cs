using Fendalia.Plugin.Shipping.Geis.Interfaces;
using GServiceProd;

namespace Fendalia.Plugin.Shipping.Geis.Services;

/// <summary>
/// Route table from the G-Service, for distribution channel 2 like the plugin's other calls.
/// </summary>
public class SoapRouteTableProvider : IRouteTableProvider
{
    private const int DistributionChannel = 2;
    private readonly IGeisSoapApiService _soap;

    public SoapRouteTableProvider(IGeisSoapApiService soap)
    {
        _soap = soap;
    }

    public Task<IReadOnlyList<RouteTable>> GetAsync(DateTime validDate, CancellationToken ct = default) =>
        _soap.RouteTableAsync(validDate, DistributionChannel, ct);
}
