/*
 * Contract for printing DPD labels and for ordering or cancelling pickups by record id, on top of
 * the generic carrier shipment operations.
 */
using Fendalia.Nop.Shipping.Services.Interfaces;
using Fendalia.Plugin.Shipping.DPD.Core.Domain;

namespace Fendalia.Plugin.Shipping.DPD.Services.Interfaces
{
    public interface IDPDShipmentManagementService: ICarrierShipmentService<DPDShipment>
    {
         Task<byte[]> PrintLabelsAsync(List<int> ids);

         Task OrderPickupAsync(List<int> ids);

         Task CancelPickupAsync(List<int> ids);
    }
}
