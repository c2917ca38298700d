/*
 * Writes an ERP's reply for a batch of orders into OrderExtender rows and reports the outcome as
 * text. Each DTO is looked up as a shop order, and its extender is found by NOPCOrderID or
 * created, then filled and inserted or updated. A missing order or an exception counts as an error
 * for that DTO only, and the loop goes on with the next one.
 */
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationOrders.Api.DTOs;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationOrders.Core.Domain;
using Nop.Data;
using Nop.Services.Orders;
using System.Text;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationOrders.Services.Helpers
{
    /// <summary>
    /// Records the ERP's answer for each order in its OrderExtender. An order the ERP took keeps
    /// the ERP's order ID; one it refused keeps an empty ID, so OrderGetProcessor offers it again.
    /// </summary>
    public sealed class OrderUpdateProcessor
    {
        private readonly IRepository<OrderExtender> _orderExtenderRepository;
        private readonly IOrderService _orderService;

        public OrderUpdateProcessor(IRepository<OrderExtender> orderExtenderRepository, IOrderService orderService)
        {
            _orderExtenderRepository = orderExtenderRepository;
            _orderService = orderService;
        }

        /// <summary>
        /// Returns one log line per missing order, refused order or exception, then a summary. For
        /// example, three DTOs with one accepted, one refused and one unknown ID give two lines
        /// plus "Updated 2 orders, 1 errors.", since a refusal still counts as updated.
        /// </summary>
        public async Task<string> UpdateOrders(IEnumerable<OrderDTO> orderDTOs)
        {
            var log = new StringBuilder();
            var updated = 0;
            var errors = 0;

            foreach (var dto in orderDTOs)
            {
                try
                {
                    var order = await _orderService.GetOrderByIdAsync(dto.OrderID);
                    if (order == null)
                    {
                        log.AppendLine($"Order {dto.OrderID} was not found.");
                        errors++;
                        continue;
                    }

                    // An order counts as taken only when its status is not Error and an external
                    // ID came back. An Error status that carries an ID, or any status without an
                    // ID, counts as refused.
                    var received = dto.Status != OrderStatusType.Error && !string.IsNullOrEmpty(dto.OrderExternalID);
                    var extender = await _orderExtenderRepository.Table.FirstOrDefaultAsync(e => e.NOPCOrderID == order.Id)
                        ?? new OrderExtender { NOPCOrderID = order.Id };
                    extender.ExternalID = received ? dto.OrderExternalID : string.Empty;
                    extender.OzExternalID = dto.OzErpID;
                    extender.SentToExternalSystemDate = DateTime.UtcNow;
                    extender.ReceivedByExternalSystem = received;
                    // The in-progress flag is cleared for both outcomes, so the order is no longer
                    // held as being processed.
                    extender.IsBeingProcessing = false;

                    // Id 0 marks an extender that was created just above and is not stored yet.
                    if (extender.Id == 0)
                        await _orderExtenderRepository.InsertAsync(extender);
                    else
                        await _orderExtenderRepository.UpdateAsync(extender);

                    if (!received)
                        log.AppendLine($"Order {order.Id} was not taken by the ERP: {dto.ErrorMessage}");
                    updated++;
                }
                catch (Exception ex)
                {
                    log.AppendLine($"Error updating order {dto.OrderID}: {ex.Message}");
                    errors++;
                }
            }

            log.AppendLine($"Updated {updated} orders, {errors} errors.");
            return log.ToString();
        }
    }
}
