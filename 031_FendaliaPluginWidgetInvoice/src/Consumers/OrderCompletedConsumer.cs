/*
 * Creates invoices automatically when an order moves into the Complete status. It reacts only to a
 * real transition into Complete, and only when the order's store has the plugin enabled with
 * auto-creation switched on. It skips orders that already have an invoice. Any failure during
 * lookup or creation is logged and swallowed, so it never breaks the status change that raised the
 * event.
 */
using Microsoft.Extensions.Logging;
using Nop.Core.Domain.Orders;
using Nop.Services.Configuration;
using Nop.Services.Events;
using Fendalia.Plugin.Widget.Invoice;
using Fendalia.Plugin.Widget.Invoice.Interfaces;
using Fendalia.Plugin.Widget.Invoice.Services.Interfaces;

namespace Fendalia.Plugin.Widget.Invoice.Consumers;

public class OrderCompletedConsumer : IConsumer<OrderStatusChangedEvent>
{
    private readonly ISettingService _settingService;
    private readonly IInvoiceService _invoiceService;
    private readonly ILogger<OrderCompletedConsumer> _logger;

    public OrderCompletedConsumer(
        ISettingService settingService,
        IInvoiceService invoiceService,
        ILogger<OrderCompletedConsumer> logger)
    {
        _settingService = settingService;
        _invoiceService = invoiceService;
        _logger = logger;
    }

    public async Task HandleEventAsync(OrderStatusChangedEvent eventMessage)
    {
        var order = eventMessage?.Order;
        if (order is null)
            return;

        // Both checks are needed. The first ignores every status other than Complete. The second
        // ignores events where the order was already Complete before, so a re-saved complete order
        // does not trigger creation again.
        if (order.OrderStatusId != (int)OrderStatus.Complete ||
            eventMessage.PreviousOrderStatus == OrderStatus.Complete)
            return;

        var settings = await _settingService.LoadSettingAsync<InvoiceSettings>(order.StoreId);
        // Settings come from the order's own store. A null settings object counts as disabled
        // because of the != true comparison.
        if (settings?.Enabled != true || !settings.AutoCreateOnOrderCompleted)
            return;

        try
        {
            // Checking for an existing invoice first keeps the handler idempotent when it receives
            // repeated completion events for the same order.
            var existingInvoice = await _invoiceService.GetByOrderIdAsync(order.Id);
            if (existingInvoice != null)
                return;

            await _invoiceService.CreateForOrderIdAsync(order.Id, null, "System (auto)");
            _logger.LogInformation("Invoice auto-created for OrderId={OrderId}", order.Id);
        }
        catch (Exception ex)
        {
            // Exceptions are logged with the order id and not rethrown, so an invoice failure does
            // not abort the event pipeline.
            _logger.LogError(ex, "Failed to auto-create invoice for OrderId={OrderId}", order.Id);
        }
    }
}
