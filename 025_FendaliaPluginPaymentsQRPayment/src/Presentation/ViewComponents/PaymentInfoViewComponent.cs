using Fendalia.Plugin.Payments.QRPayment.Infrastructure;
using Fendalia.Plugin.Payments.QRPayment.Infrastructure.Settings;
using Microsoft.AspNetCore.Mvc;
using Nop.Services.Orders;
using Nop.Web.Framework.Components;
using System.Threading.Tasks;

namespace Fendalia.Plugin.Payments.QRPayment.Presentation.ViewComponents
{
    /// <summary>
    /// Represents the payment info view component
    /// </summary>
    public class PaymentInfoViewComponent : NopViewComponent
    {

        /// <summary>
        /// Ctor
        /// </summary>
        public PaymentInfoViewComponent()
        {
           
        }


        /// <summary>
        /// Invoke the view component
        /// </summary>
        /// <param name="widgetZone">Widget zone name</param>
        /// <param name="additionalData">Additional parameters</param>
        /// <returns>View component result</returns>
        public async Task<IViewComponentResult> InvokeAsync(string widgetZone, object additionalData)
        {
           
            // The view gets no model, so everything shown during checkout must come from the view
            // itself.
            var viewPath = $"~{QRPaymentDefaults.PluginPath}Presentation/Views/PaymentInfo.cshtml";
            // Neither the widget zone nor additionalData affects the output; every call renders
            // the same view.
            return View(viewPath);
        }

    }
}
