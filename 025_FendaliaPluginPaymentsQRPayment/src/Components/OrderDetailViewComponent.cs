/*
 * Shows the plugin's payment instructions on a customer's order detail page. InvokeAsync takes the
 * order details model passed in as additional data and reloads the order to get its total,
 * currency rate, payment method and payment status. It joins these with the plugin settings into a
 * QRPaymentModel for the OrderDetail view. The view also learns whether the order used this
 * plugin's method and whether it is already paid.
 */
using Microsoft.AspNetCore.Mvc;
using Fendalia.Plugin.Payments.QRPayment;
using Fendalia.Plugin.Payments.QRPayment.Models;
using Nop.Core.Domain.Orders;
using Nop.Services.Orders;
using Nop.Web.Framework.Components;
using System.Globalization;
using Nop.Core.Domain.Payments;

namespace Fendalia.Plugin.Payments.QRPayment.Components;

public class OrderDetailViewComponent : NopViewComponent
{
    private readonly QRPaymentSettings _qrPaymentSettings;
    private readonly IOrderService _orderService;

    public OrderDetailViewComponent(QRPaymentSettings qrPaymentSettings, IOrderService orderService)
    {
        _qrPaymentSettings = qrPaymentSettings;
        _orderService = orderService;
    }

    public async Task<IViewComponentResult> InvokeAsync(string widgetZone, object additionalData)
    {
        // Any other kind of additional data yields empty content, so the widget renders nothing in
        // zones that pass a different model.
        if (additionalData is not Nop.Web.Models.Order.OrderDetailsModel model)
            return Content("");

        int orderId = model.Id;
        // The customer-facing order number, not the numeric id, becomes the VS value.
        string OrderNumber = model.CustomOrderNumber;
        Order order = await _orderService.GetOrderByIdAsync(orderId);

        if (order == null)
            return Content("Objednávka nenalezena");

        // The total is the order's stored total converted at the order's currency rate, so it matches
        // the customer's currency code below.
        decimal amount = order.OrderTotal * order.CurrencyRate;
        PaymentStatus paymentStatus = order.PaymentStatus;

        string paymentSystemName = order.PaymentMethodSystemName;
        bool correctMethod = false;

        // Exact, case-sensitive match on the system name; orders paid another way still get a
        // model, just with CorrectMethodSelected false.
        if (paymentSystemName == QRPaymentDefaults.SystemName)
        {
            correctMethod = true;
        }

        // Amount uses invariant culture and two decimals whatever the request culture, e.g. 1234.5
        // becomes "1234.50".
        var paymentinfo = new Fendalia.Plugin.Payments.QRPayment.Models.QRPaymentModel
        {
            AccountNumber = _qrPaymentSettings.BankAccountNumber,
            BankCode = _qrPaymentSettings.BankCode,
            Amount = amount.ToString("0.00", CultureInfo.InvariantCulture),
            Currency = order.CustomerCurrencyCode,
            VS = OrderNumber,
            Message = _qrPaymentSettings.QRMessage,
            Size = _qrPaymentSettings.QRSize,

            ShowInstructionsInOrderDetail = _qrPaymentSettings.ShowInstructionsInOrderDetail,
            AdditionalInfo = _qrPaymentSettings.AdditionalInfo,
            UseQR = _qrPaymentSettings.UseQR,
            ShowQRInOrderDetail = _qrPaymentSettings.ShowQRInOrderDetail,
            CorrectMethodSelected = correctMethod
            
        };

        // IsPaid is set only for PaymentStatus.Paid; pending or other statuses leave it unset.
        if (paymentStatus == PaymentStatus.Paid)
        {
            paymentinfo.IsPaid = true;
        }

        return View("~" + QRPaymentDefaults.PluginPath + "Views/OrderDetail.cshtml", paymentinfo);
    }
}
