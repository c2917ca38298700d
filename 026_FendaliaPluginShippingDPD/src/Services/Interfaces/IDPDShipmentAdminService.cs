using Fendalia.Plugin.Shipping.DPD.Api.DTO;
using Fendalia.Plugin.Shipping.DPD.Presentation.Models;
using Microsoft.AspNetCore.Http;
using Nop.Core.Domain.Common;
using Address = Nop.Core.Domain.Common.Address;
using Nop.Core.Domain.Orders;
using System.Threading.Tasks;

namespace Fendalia.Plugin.Shipping.DPD.Services.Interfaces
{
    /// <summary>
    /// Service interface for handling DPD shipment operations in the Admin area.
    /// This includes preparing shipment configuration, creating shipments, generating labels, and displaying status.
    /// </summary>
    public interface IDPDShipmentAdminService
    {
        /// <summary>
        /// Retrieves Nop store default snder address
        /// </summary>
        /// <returns></returns>
        Task<Address> GetNopDefaultSenderAddressAsync();

        /// <summary>
        /// Prepares the shipment configuration model in the Admin area based on order ID.
        /// </summary>
        Task<DPDShipmentModel> PrepareAdminShipmentConfigurationAsync(int orderId);

        /// <summary>
        /// Saves the DPD shipment-related data from the form into the model and result.
        /// </summary>
        Task SaveDpdShipmentDataAsync(int orderId, IFormCollection form);

        /// <summary>
        /// Generates a PDF shipping label for a given shipment and saves it to DPD CarrierShipment entry.
        /// </summary>
        Task<PrintLabelResult> GenerateLabelPdfAsync(int shipmentId);
    }
}
