/*
 * Contract over the Geis SOAP types. It creates an export and returns its pack number, and fetches
 * labels. It deletes shipments and queries statuses and details. It also reads delivery routing,
 * route tables and status codes.
 */
using GServiceProd;

namespace Fendalia.Plugin.Shipping.Geis.Interfaces;

public interface IGeisSoapApiService
{
    Task<string> InsertExportAndGetPackNumberAsync(ExportRequest export, CancellationToken ct = default);
    Task<LabelResponse> GetLabelAsync(LabelRequest req, CancellationToken ct = default);
    Task<DeleteShipmentResponse> DeleteShipmentAsync(DeleteShipmentRequest req, CancellationToken ct = default);
    Task<ShipmentStatusResponse[]> ShipmentStatusAsync(ShipmentStatusRequest req, CancellationToken ct = default);
    Task<Shipment> ShipmentDetailAsync(ShipmentReqeust req, CancellationToken ct = default);

    Task<DeliveryRouting> DeliveryRoutingAsync(DeliveryRoutingRequest req, CancellationToken ct = default);

    /// <summary>
    /// The distribution channel is passed explicitly here, while the status codes call defaults it
    /// to 2.
    /// </summary>
    Task<IReadOnlyList<RouteTable>> RouteTableAsync(DateTime validDate, int distributionChannel, CancellationToken ct = default);
    
    Task<Status[]> GetAllStatusCodesAsync(int distributionChannel = 2, CancellationToken ct = default);

    // ShipmentStatus με λίστα αριθμών
    Task<ShipmentStatusResponse[]> ShipmentStatusAsync(IEnumerable<string> shipmentNumbers, CancellationToken ct = default);

}
