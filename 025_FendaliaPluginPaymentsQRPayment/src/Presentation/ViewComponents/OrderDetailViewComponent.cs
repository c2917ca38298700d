/*
 * Renders the QR payment instructions for the order detail page when called for a widget zone. It
 * takes the page's order details model from the extra data, loads the order again by its id, and
 * builds a QRPaymentModel from the plugin settings plus the order's amount, currency and custom
 * order number. It also sets a flag for whether the order used this plugin's payment method and
 * one for whether the order is paid. The view decides what to show from these flags.
 */
using Fendalia.Plugin.Payments.QRPayment.Infrastructure;
using Fendalia.Plugin.Payments.QRPayment.Infrastructure.Settings;
using Fendalia.Plugin.Payments.QRPayment.Presentation.Models;
using Microsoft.AspNetCore.Mvc;
using System.Threading.Tasks;
using Nop.Services.Orders;
using Nop.Web.Models.Order;
using Nop.Core.Domain.Payments;
using Nop.Web.Framework.Components;

namespace Fendalia.Plugin.Payments.QRPayment.Presentation.ViewComponents;

public class OrderDetailViewComponent : NopViewComponent
{
    private readonly QRPaymentSettings _qrPaymentSettings;
    private readonly IOrderService _orderService;

    public OrderDetailViewComponent(QRPaymentSettings qrPaymentSettings, IOrderService orderService)
    {
        _qrPaymentSettings = qrPaymentSettings;
        _orderService = orderService;
    }

    /// <summary>
    /// Invokes the view component asynchronously
    /// </summary>
    /// <param name="additionalData">OrderDetailsModel</param>
    public async Task<IViewComponentResult> InvokeAsync(string widgetZone, object additionalData)
    {
        // A null value or any other model type yields empty content, so nothing is rendered in
        // that zone.
        if (additionalData is not OrderDetailsModel orderDetailsModel)
        {
            return Content("");
        }

        var orderId = orderDetailsModel.Id;
        var OrderNumber = orderDetailsModel.CustomOrderNumber;

        var order = await _orderService.GetOrderByIdAsync(orderId);
        if (order == null)
        {
            // An id with no stored order returns a fixed text message instead of the view.
            return Content("Objednávka nenalezena");
        }


        // The order total is held in the primary currency, so it is converted into the customer's
        // currency. For example, 100 × 24.5 = 2450, which is formatted below as "2450.00" with a
        // dot separator whatever the server culture.
        decimal total = order.OrderTotal * order.CurrencyRate;

        var OrderPaymentStatus = order.PaymentStatus;

        var paymentSysMethod = order.PaymentMethodSystemName;
        // The match is an exact, case-sensitive string comparison, so a null or differently cased
        // system name leaves this false.
        bool case_correct_system_method = false;
        if (paymentSysMethod == QRPaymentDefaults.SystemName)
            case_correct_system_method = true;

        var model = new QRPaymentModel
        {
            AccountNumber = _qrPaymentSettings.BankAccountNumber,
            BankCode = _qrPaymentSettings.BankCode,
            Amount = total.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture),
            Currency = order.CustomerCurrencyCode,
            VS = OrderNumber,
            Message = _qrPaymentSettings.QRMessage,
            Size = _qrPaymentSettings.QRSize,
            ShowInstructionsInOrderDetail = _qrPaymentSettings.ShowInstructionsInOrderDetail,
            AdditionalInfo = _qrPaymentSettings.AdditionalInfo,
            UseQR = _qrPaymentSettings.UseQR,
            ShowQRInOrderDetail = _qrPaymentSettings.ShowQRInOrderDetail,
            CorrectMethodSelected = case_correct_system_method
        };

        // Only the Paid status sets the flag, so every other payment status leaves IsPaid
        // unchanged.
        if (OrderPaymentStatus == PaymentStatus.Paid)
        {
            model.IsPaid = true;
        }

        // The path is "~" followed by PluginPath, so PluginPath must end with a slash to join with
        // "Presentation".
        return View($"~{QRPaymentDefaults.PluginPath}Presentation/Views/OrderDetail.cshtml", model);
    }
}
