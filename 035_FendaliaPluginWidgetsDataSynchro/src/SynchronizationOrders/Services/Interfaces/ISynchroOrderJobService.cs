/*
 * Declares order synchronization operations: an Execute that takes an endpoint name and returns
 * text, and a fetch of new orders whose OrderDTO sequence is the type the update method accepts.
 */
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationOrders.Api.DTOs;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationOrders.Services.Interfaces
{
    public interface ISynchroOrderJobService
    {
        string Execute(string endpointName);
        Task<IEnumerable<OrderDTO>> GetNewOrdersAsync();
        Task<bool> UpdateOrderExtendersAsync(IEnumerable<OrderDTO> newOrders);
    }
}
