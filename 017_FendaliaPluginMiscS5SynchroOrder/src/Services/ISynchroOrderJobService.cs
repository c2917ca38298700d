/*
 * Contract that the API controller calls to fetch new orders and report their synchronization
 * outcomes.
 */
using Fendalia.Plugin.Misc.S5SynchroOrder.DTOs;

namespace Fendalia.Plugin.Misc.S5SynchroOrder.Services
{
    public interface ISynchroOrderJobService
    {
        string Execute(string endpointName);

        Task<IEnumerable<OrderDTO>> GetNewOrdersAsync();

        Task<bool> UpdateOrderExtendersAsync(IEnumerable<OrderDTO> newOrders);
    }
}
