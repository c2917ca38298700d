/*
 * Declares the asynchronous calls made to the PPL REST API: creating shipments and order batches,
 * getting labels, cancelling, tracking, reading status codes, phases and customer addresses, and
 * testing the connection. Label, cancel and batch-status calls are keyed by a batch ID, while
 * tracking takes a shipment number.
 */
using Fendalia.Plugin.Shipping.PPL.Api.DTOs;
using Fendalia.Plugin.Shipping.PPL.Models.DTOs;

namespace Fendalia.Plugin.Shipping.PPL.Services.Interfaces;

/// <summary>
/// Low-level PPL API client contract.
/// Covers HTTP communication with the PPL REST API.
/// </summary>
public interface IPPLApiService
{
    Task<string> CreateShipmentAsync(PPLCreateShipmentRequest request);

    /// <summary>
    /// Returns the label as raw bytes for the given batch ID.
    /// </summary>
    Task<byte[]> GenerateLabelAsync(string batchID);

    Task<PPLCancelShipmentResponse> CancelShipmentAsync(string batchID);

    Task<PPLShipmentTrackingResponse> GetShipmentTrackingAsync(string shipmentNumber);

    Task<List<PPLStatusCodeDto>> GetAllStatusCodesAsync();

    Task<List<PPLCustomerAddressResponse>> GetCustomerAddressesAsync();

    Task<PPLShipmentBatchStatusResponse> GetShipmentBatchStatusAsync(string batchId);

    Task<List<PPLShipmentPhaseDTO>> GetAllShipmentPhasesAsync();

    /// <summary>
    /// The token defaults to CancellationToken.None, so callers may leave it out.
    /// </summary>
    Task<TestConnectionResult> TestApiAsync(CancellationToken ct = default);

    /// <summary>
    /// Defaults are 5 attempts with a 1000 ms delay, and callers can pass other values to change
    /// how long the wait lasts.
    /// </summary>
    Task<PPLShipmentBatchStatusResponse> WaitForShipmentNumberAsync(string batchId, int maxAttempts = 5, int delayMs = 1000);

    Task<string> CreateOrderBatchAsync(PPLOrderBatchRequest batchRequest);

    Task CancelOrderAsync(PPLCancelOrderRequest request);
}
