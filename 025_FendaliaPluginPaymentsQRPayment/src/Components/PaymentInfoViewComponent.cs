/*
 * Renders the plugin's PaymentInfo view with no model; it has no dependencies and ignores both
 * widgetZone and additionalData.
 */
using Microsoft.AspNetCore.Mvc;
using Nop.Core.Domain.Orders;
using Nop.Services.Localization;
using Nop.Web.Framework.Components;
using Nop.Web.Models.Checkout;

namespace Fendalia.Plugin.Payments.QRPayment.Components
{
    public class PaymentInfoViewComponent : NopViewComponent
    {
        public PaymentInfoViewComponent()
        {
        }

        public async Task<IViewComponentResult> InvokeAsync(string widgetZone, object additionalData)
        {
            return View("~" + QRPaymentDefaults.PluginPath + "Views/PaymentInfo.cshtml");
        }
    }
}
