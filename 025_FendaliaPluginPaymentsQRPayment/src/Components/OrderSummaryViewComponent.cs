/*
 * Shows the plugin's payment instructions on the checkout-completed page. InvokeAsync reads the
 * order id and order number from the CheckoutCompletedModel and reloads the order for its total,
 * currency, payment method and payment status. It joins these with the after-order settings into a
 * QRPaymentModel for the OrderSummary view. The logic matches the order detail component except
 * for which settings and visibility flags it passes.
 */
using Microsoft.AspNetCore.Mvc;
using Fendalia.Plugin.Payments.QRPayment;
using Fendalia.Plugin.Payments.QRPayment.Models;
using Nop.Core.Domain.Orders;
using Nop.Services.Orders;
using Nop.Web.Framework.Components;
using Nop.Web.Models.Checkout;
using System.Globalization;
using Nop.Core.Domain.Payments;

namespace Fendalia.Plugin.Payments.QRPayment.Components;

public class OrderSummaryViewComponent : NopViewComponent
{
    private readonly QRPaymentSettings _qrPaymentSettings;
    private readonly IOrderService _orderService;

    public OrderSummaryViewComponent(QRPaymentSettings qrPaymentSettings, IOrderService orderService)
    {
        _qrPaymentSettings = qrPaymentSettings;
        _orderService = orderService;
    }

    /// <summary>
    /// The argument is typed directly as CheckoutCompletedModel, so no type check is made here; its
    /// OrderId drives the lookup.
    /// </summary>
    public async Task<IViewComponentResult> InvokeAsync(string widgetZone, CheckoutCompletedModel additionalData)
    {
        int orderId = additionalData.OrderId;
        // The variable symbol is the order number shown on the order page, custom numbering
        // included.
        string VSinString = additionalData.CustomOrderNumber;

        Order order = await _orderService.GetOrderByIdAsync(orderId);
        // A missing order yields a plain text message instead of the view.
        if (order == null)
            return Content("Objednávka nenalezena");

        PaymentStatus paymentStatus = order.PaymentStatus;
        // The stored total is multiplied by the order's rate into the customer's currency, e.g.
        // OrderTotal 100 with CurrencyRate 25 gives 2500, formatted below as "2500.00".
        decimal amount = order.OrderTotal * order.CurrencyRate;

        string paymentSystemName = order.PaymentMethodSystemName;
        bool correctMethod = false;
        // Orders placed with another method still render the view, with CorrectMethodSelected
        // false.
        if (paymentSystemName == QRPaymentDefaults.SystemName)
        {
            correctMethod = true;
        }

        // Unlike the order detail component, this fills the after-order flags and CheckoutInfo
        // text, so the same model type drives a different set of visibility switches.
        var paymentinfo = new Fendalia.Plugin.Payments.QRPayment.Models.QRPaymentModel
        {
            AccountNumber = _qrPaymentSettings.BankAccountNumber,
            BankCode = _qrPaymentSettings.BankCode,
            Amount = amount.ToString("0.00", CultureInfo.InvariantCulture),
            Currency = order.CustomerCurrencyCode,
            VS = VSinString,
            Message = _qrPaymentSettings.QRMessage,
            Size = _qrPaymentSettings.QRSize,

            ShowInstructionsAfterOrder = _qrPaymentSettings.ShowInstructionsAfterOrder,
            CheckoutInfo = _qrPaymentSettings.CheckoutInfo,
            UseQR = _qrPaymentSettings.UseQR,
            ShowQRAfterOrder = _qrPaymentSettings.ShowQRAfterOrder,
            CorrectMethodSelected = correctMethod

        };

        // Only the Paid status sets IsPaid; every other status leaves it unset.
        if (paymentStatus == PaymentStatus.Paid)
        {
            paymentinfo.IsPaid = true;
        }

        return View("~" + QRPaymentDefaults.PluginPath + "Views/OrderSummary.cshtml", paymentinfo);
    }
}
