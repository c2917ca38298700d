/*
 * Declares asynchronous persistence operations for one carrier's shipment type: paged search,
 * fetch by identifiers, insert and update.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Fendalia.Nop.Shipping.Core.Domain;
using Fendalia.Nop.Shipping.Presentation.Models;
using Nop.Core;

namespace Fendalia.Nop.Shipping.Services.Interfaces;

/// <summary>
/// TShipment must derive from BaseCarrierShipment, so every implementation handles a shipment
/// subtype.
/// </summary>
public interface ICarrierShipmentService<TShipment> where TShipment : BaseCarrierShipment
{
    Task<IPagedList<TShipment>> SearchAsync(BaseShipmentSearchModel searchModel);
    Task<IList<TShipment>> GetByIdsAsync(List<int> ids);

    Task InsertAsync(TShipment entity);

    Task UpdateAsync(TShipment entity);
}
