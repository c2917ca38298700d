/*
 * Reacts to order status changes by creating an invoice automatically the first time an order
 * becomes Complete. This happens only if the store's settings are enabled and allow auto-creation.
 * Before creating, the consumer checks whether the order already has an invoice. Any exception
 * from the lookup or the creation is logged and not thrown back to the event publisher.
 */
using Fendalia.Nop.Utils;
using Fendalia.Plugin.Widget.Invoice.Infrastructure;
using Fendalia.Plugin.Widget.Invoice.Infrastructure.Settings;
using Fendalia.Plugin.Widget.Invoice.Services.Implementations;
using Fendalia.Plugin.Widget.Invoice.Services.Interfaces;
using Microsoft.Extensions.Logging;
using Nop.Core.Domain.Orders;
using Nop.Services.Configuration;
using Nop.Services.Events;

namespace Fendalia.Plugin.Widget.Invoice.Infrastructure.Events;

public class OrderCompletedConsumer : IConsumer<OrderStatusChangedEvent>
{
    private readonly ISettingService _settingService;
    private readonly IInvoiceService _invoiceService;
    private readonly ILogger<OrderCompletedConsumer> _logger;

    public OrderCompletedConsumer(
        global::Nop.Services.Configuration.ISettingService settingService,
        IInvoiceService invoiceService,
        ILogger<OrderCompletedConsumer> logger)
    {
        _settingService = settingService;
        _invoiceService = invoiceService;
        _logger = logger;
    }

    public async System.Threading.Tasks.Task HandleEventAsync(OrderStatusChangedEvent eventMessage)
    {
        var order = eventMessage?.Order;
        if (order == null)
            return;

        // Only when status changed into Completed
        if (order.OrderStatusId != (int)OrderStatus.Complete)
            return;

        // Skips a change from Complete to Complete, so only a real transition into Complete, such
        // as from Processing, goes on to create an invoice.
        if (eventMessage.PreviousOrderStatus == OrderStatus.Complete)
            return;

        // Loaded for the order's own store, so each store's Enabled and AutoCreateOnOrderCompleted
        // flags decide separately.
        var settings = await _settingService.LoadSettingAsync<InvoiceSettings>(order.StoreId);
        if (settings?.Enabled != true || !settings.AutoCreateOnOrderCompleted)
            return;

        try
        {
            // Returns early when an invoice already exists, so a repeated event does not create a
            // second one.
            var exists = await _invoiceService.GetByOrderIdAsync(order.Id);
            if (exists != null)
                return;

            await _invoiceService.CreateForOrderIdAsync(order.Id, issuedByCustomerId: null, issuedByName: "System (auto)");
            _logger.LogInformation("Invoice auto-created for OrderId={OrderId}", order.Id);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to auto-create invoice for OrderId={OrderId}", order.Id);
        }
    }
}
