/*
 * Receives Comgate's payment notification as a form POST to the Handler route and applies it to
 * the referenced order. The request is accepted only when the order exists and the posted secret
 * matches the Secret configured for that order's store. A PAID status then marks the order paid,
 * and CANCELLED cancels and voids it.
 */
using System.Security.Cryptography;
using System.Text;
using Fendalia.Plugin.Payments.Comgate.Infrastructure.Settings;
using Fendalia.Plugin.Payments.Comgate.Presentation.Models;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Nop.Services.Configuration;
using Nop.Services.Orders;
using Nop.Services.Payments;


namespace Fendalia.Plugin.Payments.Comgate.Presentation.Controllers.Public;

[Route("[controller]")]
[ApiController]
public class HandlerController : ControllerBase
{
    private readonly IOrderProcessingService _orderProcessingService;
    private readonly IOrderService _orderService;

    public HandlerController(
        IOrderProcessingService orderProcessingService,
        IOrderService orderService)
    {
        _orderProcessingService = orderProcessingService;
        _orderService = orderService;
    }

    [HttpPost]
    public async Task<IActionResult> HandlePaymentAsync([FromForm] PaymentResultModel data)
    {
        if (data != null)
        {
            // RefId carries the order id, as the create call sends it; a missing or non-numeric
            // refId throws here rather than returning BadRequest.
            int orderId = int.Parse(data.refId);
            var order = await _orderService.GetOrderByIdAsync(orderId);

            // An unknown order and a wrong secret give the same 400 response, so the caller cannot
            // tell which check failed.
            if (order == null || !await IsSecretValidAsync(order.StoreId, data.secret))
            {
                return BadRequest(new { Message = "Invalid data received" });
            }

            // Any status other than PAID or CANCELLED changes nothing on the order but still
            // returns 200.
            if (data.status == "PAID")
            {
                await _orderProcessingService.MarkOrderAsPaidAsync(order);
            }
            else if (data.status == "CANCELLED")
            {
                // Update the order status to canceled in nop-commerce
                order.OrderStatus = global::Nop.Core.Domain.Orders.OrderStatus.Cancelled;
                // Shipping is set to not required along with the void, so the cancelled order is
                // not left waiting for shipment.
                order.PaymentStatus = global::Nop.Core.Domain.Payments.PaymentStatus.Voided;
                order.ShippingStatus = global::Nop.Core.Domain.Shipping.ShippingStatus.ShippingNotRequired;

                await _orderService.UpdateOrderAsync(order);
            }

            return await Task.FromResult(Ok(new { Message = "Payment processed successfully" }));
        }
        else
        {
            return BadRequest(new { Message = "Invalid data received" });
        }
}

    /// <summary>
    /// Settings are loaded for the order's store, not the request's, so each store can hold its own
    /// secret. ISettingService is resolved from the request's services rather than through the
    /// constructor.
    /// </summary>
    private async Task<bool> IsSecretValidAsync(int storeId, string? secret)
    {
        var settingService = HttpContext.RequestServices.GetRequiredService<ISettingService>();
        var settings = await settingService.LoadSettingAsync<ComgateSettings>(storeId);

        // An empty posted or configured secret is always rejected, so a store without a configured
        // secret accepts no notification.
        if (string.IsNullOrEmpty(secret) || string.IsNullOrEmpty(settings.Secret))
            return false;

        // FixedTimeEquals takes time independent of where the bytes first differ, and returns
        // false when the lengths differ.
        return CryptographicOperations.FixedTimeEquals(
            Encoding.UTF8.GetBytes(secret),
            Encoding.UTF8.GetBytes(settings.Secret));
    }

}
