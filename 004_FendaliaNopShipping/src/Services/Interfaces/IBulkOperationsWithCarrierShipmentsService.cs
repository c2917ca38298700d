using Nop.Core;

using Fendalia.Nop.Shipping.Core.Domain;
using Fendalia.Nop.Shipping.Presentation.Models;

namespace Fendalia.Nop.Shipping.Services.Interfaces
{
    /// <summary>
    /// Generic bulk-operations contract for carrier shipments. Plugins implement this against
    /// their own carrier API and entity types.
    /// </summary>
    /// <typeparam name="TShipment">Carrier shipment entity type derived from <see cref="BaseCarrierShipment"/>.</typeparam>
    public interface IBulkOperationsWithCarrierShipmentsService<TShipment>
        where TShipment : BaseCarrierShipment
    {
        /// <summary>
        /// Gets a paged list of carrier shipments matching the search filter.
        /// </summary>
        /// <param name="searchModel">Search filter model with paging and filters.</param>
        /// <returns>Paged list of carrier shipments.</returns>
        Task<IPagedList<TShipment>> SearchAsync(BaseShipmentSearchModel searchModel);

        /// <summary>
        /// Gets carrier shipments by their identifiers.
        /// </summary>
        /// <param name="shipmentIds">List of carrier shipment identifiers.</param>
        /// <returns>List of carrier shipments whose identifiers match.</returns>
        Task<IList<TShipment>> GetByIdsAsync(List<int> shipmentIds);

        /// <summary>
        /// Fetches labels for the given carrier shipments and returns them as a resolved file.
        /// </summary>
        /// <param name="shipmentIds">List of carrier shipment identifiers to print labels for.</param>
        /// <returns>The bulk file result.</returns>
        Task<BulkFileResult> PrintLabelsAsync(List<int> shipmentIds);

        /// <summary>
        /// Orders the package collection from the carrier for the given carrier shipments.
        /// </summary>
        /// <param name="shipmentIds">List of carrier shipment identifiers to order collection for.</param>
        Task OrderCollectionAsync(List<int> shipmentIds);

        /// <summary>
        /// Cancels the package collection at the carrier for the given carrier shipments.
        /// </summary>
        /// <param name="shipmentIds">List of carrier shipment identifiers to cancel collection for.</param>
        Task CancelCollectionAsync(List<int> shipmentIds);
    }
}
