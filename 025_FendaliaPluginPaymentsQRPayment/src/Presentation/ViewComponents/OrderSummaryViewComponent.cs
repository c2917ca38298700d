/*
 * Renders payment instructions after checkout. It loads the completed order by its id and combines
 * the order's total, currency and custom order number with the plugin's bank and QR settings into
 * a QRPaymentModel, which goes to the plugin's OrderSummary view. The model also records whether
 * the order used this plugin's payment method and whether it is already paid, and the view decides
 * what to show from those flags. A missing order returns plain text instead of the view.
 */
using Fendalia.Plugin.Payments.QRPayment.Infrastructure;
using Fendalia.Plugin.Payments.QRPayment.Infrastructure.Settings;
using Fendalia.Plugin.Payments.QRPayment.Presentation.Models;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Services.Orders;

using Nop.Web.Framework.Components;
using Nop.Web.Models.Checkout;
using System.Globalization;
using System.Threading.Tasks;




namespace Fendalia.Plugin.Payments.QRPayment.Presentation.ViewComponents
{
    /// <summary>
    /// Represents the order summary view component
    /// </summary>
    public class OrderSummaryViewComponent : NopViewComponent
    {
        #region Fields

        private readonly QRPaymentSettings _qrPaymentSettings;
        private readonly IOrderService _orderService;



        #endregion

        #region Ctor

        /// <summary>
        /// Ctor
        /// </summary>
        public OrderSummaryViewComponent(QRPaymentSettings qrPaymentSettings,
            IOrderService orderService)
        {
            _qrPaymentSettings = qrPaymentSettings;
            _orderService = orderService;

        }


        #endregion



        #region Methods



        /// <summary>
        /// Invoke the view component
        /// </summary>
        /// <param name="widgetZone">Widget zone name</param>
        /// <param name="additionalData">Additional parameters</param>
        /// <returns>View component result</returns>
        public async Task<IViewComponentResult> InvokeAsync(string widgetZone, CheckoutCompletedModel additionalData)
        {
            // The custom order number is the variable symbol, as on the order details page and in
            // the e-mail, so the customer's transfer can be matched to this order.
            string vsString = additionalData.CustomOrderNumber;

            // Získání informací o objednávce z modelu
            var orderId = additionalData.OrderId;
            var order = await _orderService.GetOrderByIdAsync(orderId);

            if (order == null)
            {
                // Raw text is returned instead of the view, so no account or amount details are
                // rendered when the id matches no order.
                return Content("Objednávka nenalezena");
            }

            var paymentStatus = order.PaymentStatus;
            // OrderTotal is in the store's primary currency. It is multiplied by CurrencyRate in
            // the model so the amount matches the customer's currency: for example, 1000 × 0.04
            // gives "40.00", always with a dot as the decimal separator.
            var amount = order.OrderTotal;
            var paymentMethod = order.PaymentMethodSystemName;
            var methodSelected = false;

            // Orders paid with another method still get a model with CorrectMethodSelected false,
            // which leaves it to the view to hide the QR details.
            if (paymentMethod == QRPaymentDefaults.SystemName)
            {
                methodSelected = true;

            }


            // Příprava modelu s konfiguračními daty
            var model = new QRPaymentModel
            {
                AccountNumber = _qrPaymentSettings.BankAccountNumber,
                BankCode = _qrPaymentSettings.BankCode,
                Amount = (amount * order.CurrencyRate).ToString("0.00", CultureInfo.InvariantCulture),
                Currency = order.CustomerCurrencyCode,
                VS = vsString,
                Message = _qrPaymentSettings.QRMessage,
                Size = _qrPaymentSettings.QRSize,
                ShowInstructionsAfterOrder = _qrPaymentSettings.ShowInstructionsAfterOrder,
                CheckoutInfo = _qrPaymentSettings.CheckoutInfo,
                UseQR = _qrPaymentSettings.UseQR,
                ShowQRAfterOrder = _qrPaymentSettings.ShowQRAfterOrder,
                CorrectMethodSelected = methodSelected
            };
            // Only Paid sets IsPaid, and any other status leaves it at its default.
            if (paymentStatus == PaymentStatus.Paid)
            {
                model.IsPaid = true;
            }

            // The app-relative path points into the plugin's own folder, not the usual view
            // locations.
            var viewPath = $"~{QRPaymentDefaults.PluginPath}Presentation/Views/OrderSummary.cshtml";
            return View(viewPath, model);
        }




        #endregion

    }
}
