/*
 * Decides whether one parsed payment can mark an order as paid and, if so, marks it.
 * ProcessOrderAsync rejects a blank order number or a null amount, looks the order up by its
 * custom order number, compares the total exactly, and only then checks the current payment
 * status. Any rejection is logged and returns false, and an amount mismatch also sends a
 * notification through PaymentNotifierService.
 */
using System;
using System.Threading.Tasks;
using Nop.Core.Domain.Payments;
using Nop.Services.Logging;
using Nop.Services.Orders;

namespace Fendalia.Plugin.Misc.PairingPaymentsCeskaSporitelna.Services.Implementations;

/// <summary>
/// Service for processing payment orders.
/// </summary>
public class OrderProcessorService
{
    private readonly IOrderService _orderService;
    private readonly ILogger _logger;
    private readonly PaymentNotifierService _paymentNotifierService;

    /// <summary>
    /// Initializes a new instance of the <see cref="OrderProcessorService"/> class.
    /// </summary>
    public OrderProcessorService(IOrderService orderService, ILogger logger,
        PaymentNotifierService paymentNotifierService)
    {
        _orderService = orderService;
        _logger = logger;
        _paymentNotifierService = paymentNotifierService;
    }

    /// <summary>
    /// Processes an order based on the payment information from email
    /// </summary>
    /// <param name="orderNumber">Order number from the email</param>
    /// <param name="emailAmount">Amount from the email</param>
    /// <returns>True if order was successfully processed, false otherwise</returns>
    public async Task<bool> ProcessOrderAsync(string orderNumber, decimal? emailAmount)
    {
        if (string.IsNullOrWhiteSpace(orderNumber))
        {
            _logger.Warning("PairingPaymentsCeskaSporitelna: Order number is null or empty. " +
                            "Order pair failed");
            return false;
        }

        if (emailAmount == null)
        {
            _logger.Warning($"PairingPaymentsCeskaSporitelna: Email amount is null for order {orderNumber}. " +
                            $"Order pair failed");
            return false;
        }

        try
        {
            var order = await _orderService.GetOrderByCustomOrderNumberAsync(orderNumber);
            if (order == null)
            {
                _logger.Warning(
                    $"PairingPaymentsCeskaSporitelna: Order with number {orderNumber} not found. " +
                    $"Order pair failed");
                return false;
            }

            // Decimal equality ignores trailing zeros, so an order total of 1234.5 matches an
            // email amount of 1234.50; any other difference, even one hundredth, counts as a
            // mismatch.
            if (order.OrderTotal != emailAmount)
            {
                // The mismatch check comes before the paid check, so a notification is sent even
                // when the order is already paid; an exception while notifying lands in the catch
                // below and also returns false.
                await _paymentNotifierService.NotifyMismatchAsync(orderNumber, order.CustomerLanguageId, order.OrderTotal, (decimal)emailAmount);
                _logger.Warning(
                    $"PairingPaymentsCeskaSporitelna: Amount mismatch for order {orderNumber}. Expected: {order.OrderTotal}, Received: {emailAmount.Value}");
                return false;
            }

            if (order.PaymentStatus == PaymentStatus.Paid)
            {
                _logger.Warning(
                    $"PairingPaymentsCeskaSporitelna: Order {orderNumber} is already marked as paid. " +
                    $"Order pair failed");
                return false;
            }

            // Only PaymentStatus is changed here; the update writes the order back with that
            // change.
            order.PaymentStatus = PaymentStatus.Paid;
            await _orderService.UpdateOrderAsync(order);
            return true;
        }
        catch (Exception ex)
        {
            _logger.Error(
                $"PairingPaymentsCeskaSporitelna: Error processing order {orderNumber} with amount {emailAmount.Value}. " +
                $"Order pair failed. Exception: {ex.Message}", ex);
            return false;
        }
    }
}
