/*
 * Routes each G-Service operation through CallAsync. For every call it builds a new SOAP client
 * from the stored GeisSettings, pairs the request with a header from the injected factory, and
 * unwraps the ResponseOf<T> envelope. A status other than OK becomes a NopException carrying the
 * error code and message; otherwise the response object is returned. The route-table and
 * status-list calls turn a null object into an empty array. The client is closed after every call,
 * or aborted if its channel faulted.
 */
using System.ServiceModel;
using Fendalia.Plugin.Shipping.Geis.Interfaces;
using GServiceProd;
using Nop.Core;
using Nop.Services.Configuration;

namespace Fendalia.Plugin.Shipping.Geis.Services;

/// <summary>
/// Calls the Geis G-Service through the generated SOAP client at the configured ApiUrl. Each call
/// carries a fresh request header; an answer with an error status throws NopException.
/// </summary>
public class GeisSoapApi : IGeisSoapApiService
{
    /// <summary>
    /// Invoked once per call in CallAsync, so every request gets a header object of its own.
    /// </summary>
    private readonly Func<RequestHeader> _header;
    private readonly ISettingService _settingService;

    public GeisSoapApi(Func<RequestHeader> header, ISettingService settingService)
    {
        _header = header;
        _settingService = settingService;
    }

    /// <summary>
    /// The null-conditional makes an OK answer with no response object yield a null pack number
    /// instead of throwing.
    /// </summary>
    public async Task<string> InsertExportAndGetPackNumberAsync(ExportRequest export, CancellationToken ct = default) =>
        (await CallAsync<Export>(async (c, h) => await c.InsertExportAsync(new() { Header = h, Request = export }), ct))?.PackNumber;

    public Task<LabelResponse> GetLabelAsync(LabelRequest req, CancellationToken ct = default) =>
        CallAsync<LabelResponse>(async (c, h) => await c.GetLabelAsync(new() { Header = h, Request = req }), ct);

    public Task<DeleteShipmentResponse> DeleteShipmentAsync(DeleteShipmentRequest req, CancellationToken ct = default) =>
        CallAsync<DeleteShipmentResponse>(async (c, h) => await c.DeleteShipmentAsync(new() { Header = h, Request = req }), ct);

    public Task<ShipmentStatusResponse[]> ShipmentStatusAsync(ShipmentStatusRequest req, CancellationToken ct = default) =>
        CallAsync<ShipmentStatusResponse[]>(async (c, h) => await c.ShipmentStatusAsync(new() { Header = h, Request = req }), ct);

    /// <summary>
    /// Each number becomes one ShipmentStatusItem, and an empty sequence sends an empty array.
    /// </summary>
    public Task<ShipmentStatusResponse[]> ShipmentStatusAsync(IEnumerable<string> shipmentNumbers, CancellationToken ct = default) =>
        ShipmentStatusAsync(new ShipmentStatusRequest
        {
            ShipmentsNumbers = shipmentNumbers.Select(n => new ShipmentStatusItem { ShipmentNumber = n }).ToArray()
        }, ct);

    public Task<Shipment> ShipmentDetailAsync(ShipmentReqeust req, CancellationToken ct = default) =>
        CallAsync<Shipment>(async (c, h) => await c.ShipmentDetailAsync(new() { Header = h, Request = req }), ct);

    public Task<DeliveryRouting> DeliveryRoutingAsync(DeliveryRoutingRequest req, CancellationToken ct = default) =>
        CallAsync<DeliveryRouting>(async (c, h) => await c.DeliveryRoutingAsync(new() { Header = h, Request = req }), ct);

    public async Task<IReadOnlyList<RouteTable>> RouteTableAsync(DateTime validDate, int distributionChannel, CancellationToken ct = default) =>
        await CallAsync<RouteTable[]>(async (c, h) => await c.RouteTableAsync(new()
        {
            Header = h,
            Request = new RouteTableRequest { ValidDate = validDate, DistributionChannel = distributionChannel }
        }), ct) ?? [];

    /// <summary>
    /// The default channel 2 is the same value SoapRouteTableProvider passes for route tables.
    /// </summary>
    public async Task<Status[]> GetAllStatusCodesAsync(int distributionChannel = 2, CancellationToken ct = default) =>
        await CallAsync<Status[]>(async (c, h) => await c.StatusListAsync(new()
        {
            Header = h,
            Request = new StatusRequest { DistributionChannel = distributionChannel }
        }), ct) ?? [];

    private async Task<T> CallAsync<T>(Func<GServiceClient, RequestHeader, Task<ResponseOf<T>>> call, CancellationToken ct)
    {
        var client = await CreateClientAsync();
        try
        {
            // WaitAsync only stops awaiting when ct is cancelled. The finally block below still
            // closes or aborts the client.
            var response = await call(client, _header()).WaitAsync(ct);
            if (response.Status != ResponseStatus.OK)
                throw new NopException($"Geis G-Service: {response.ErrorCode} {response.ErrorMessage}".TrimEnd());
            return response.ResponseObject;
        }
        finally
        {
            // Close on a faulted channel throws, so a faulted client is torn down with Abort
            // instead.
            if (client.State == CommunicationState.Faulted)
                client.Abort();
            else
                client.Close();
        }
    }

    /// <summary>
    /// The generated binding asks for https; a plain http address gets the same binding without
    /// transport security.
    /// </summary>
    private async Task<GServiceClient> CreateClientAsync()
    {
        // Settings are read on every call, so a changed ApiUrl applies to the next request.
        var settings = await _settingService.LoadSettingAsync<GeisSettings>();
        var address = new EndpointAddress(settings.ApiUrl);
        // The https scheme gets transport security and any other scheme gets none. The size and
        // reader limits are raised to their maximum so that large answers, such as labels, are not
        // rejected by the binding's default limits.
        var binding = new BasicHttpBinding(address.Uri.Scheme == Uri.UriSchemeHttps ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None)
        {
            MaxBufferSize = int.MaxValue,
            ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max,
            MaxReceivedMessageSize = int.MaxValue,
            AllowCookies = true
        };
        return new GServiceClient(binding, address);
    }
}
