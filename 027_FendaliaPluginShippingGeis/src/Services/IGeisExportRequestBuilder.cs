/*
 * Contract that builds a Geis export request from a Nop shipment, its order, the plugin's shipment
 * row, a sender address and the plugin settings.
 */
using Nop.Core.Domain.Shipping;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Common;
using GServiceProd;
using Fendalia.Plugin.Shipping.Geis.Domain;

namespace Fendalia.Plugin.Shipping.Geis.Services
{
    public interface IGeisExportRequestBuilder
    {
        Task<ExportRequest> BuildAsync(
            global::Nop.Core.Domain.Shipping.Shipment nopShipment,
            Order order,
            GeisShipment geisRow,
            Address sender,
            GeisSettings settings);
    }
}
