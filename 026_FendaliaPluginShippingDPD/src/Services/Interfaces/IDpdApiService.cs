using Fendalia.Plugin.Shipping.DPD.Api.DTO;
using Fendalia.Plugin.Shipping.DPD.Presentation.Models;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Fendalia.Plugin.Shipping.DPD.Services.Interfaces
{
    /// <summary>
    /// Service interface for interacting with the DPD Shipping API.
    /// Provides methods to create and validate DPD shipments, handle API requests and responses, and perform connection testing.
    /// </summary>
    public interface IDPDApiService
    {
        /// <summary>
        /// Creates a shipment (parcel and label) using the DPD API, with the settings of the given
        /// store, else of the active store scope.
        /// </summary>
        Task<List<DPDCreateShipmentResponse>> CreateShipmentAsync(DPDCreateShipmentRequest request, int? storeId = null);

        /// <summary>
        /// Retrieves all registered DPD accounts associated with the current API credentials.
        /// </summary>
        Task<List<DPDGetAccountResponse>> GetDpdAccountsAsync();

        /// <summary>
        /// Generates a PDF label.
        /// </summary>
        Task<byte[]> GenerateLabelPdfAsync(string trackingNumber);

        /// <summary>
        /// Used for admin UI purposes (fetching single shipment current status)
        /// </summary>
        /// <returns></returns>
        Task<DPDSingleParcelTrackingResponse> FetchShipmentStatusFromApiAsync(string shipmentApiID);

        /// <summary>
        /// Test connection - DPD Geo API.
        /// Used in configuration view.
        /// </summary>
        Task<TestConnectionResult> TestGeoApiAsync(CancellationToken ct = default);

        /// <summary>
        /// generates PDF labels from list (downloads label)
        /// </summary>
        /// <param name="parcelNumbers"></param>
        /// <returns></returns>
        Task<byte[]> GenerateMultiplePdfLabelsAsync(IEnumerable<string> parcelNumbers);

        /// <summary>
        /// Creates a pickup order in DPD API.
        /// </summary>
        Task<IList<DPDCreatePickupOrderResponseItem>> CreatePickupOrdersAsync(IEnumerable<DPDCreatePickupOrderRequest> orders);

        /// <summary>
        /// Cancels an existing pickup order in DPD API.
        /// </summary>
        Task<DPDCancelPickupOrderResponse> CancelPickupOrderAsync(long pickupOrderId);
        /// <summary>
        /// Loads details of one parcel shop by its DPD identifier. When lang is null the request is
        /// made without a language choice.
        /// </summary>
        Task<DPDPickupPointDetailDTO> GetParcelShopByIdAsync(string parcelShopId, string lang = null, CancellationToken ct = default);
    }
}
