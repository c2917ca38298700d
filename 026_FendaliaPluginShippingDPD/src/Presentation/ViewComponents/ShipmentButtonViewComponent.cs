/*
 * Adds a print-label button to the admin order shipment details page, but only for DPD shipments.
 * InvokeAsync renders nothing unless it is called for the shipment-buttons widget zone with a
 * ShipmentModel. It then asks IDPDShippingOptionService whether the order's shipping method
 * matches an enabled DPD option and, if so, renders the button partial with the shipment as its
 * model.
 */
using Fendalia.Plugin.Shipping.DPD.Infrastructure;
using Fendalia.Plugin.Shipping.DPD.Services.Interfaces;
using Microsoft.AspNetCore.Mvc;
using Nop.Web.Areas.Admin.Models.Orders;
using Nop.Web.Framework.Components;
using Nop.Web.Framework.Infrastructure;

namespace Fendalia.Plugin.Shipping.DPD.Presentation.ViewComponents
{
    public class ShipmentButtonViewComponent : NopViewComponent
    {
        private readonly IDPDShippingOptionService _shippingOptionService;

        public ShipmentButtonViewComponent(IDPDShippingOptionService shippingOptionService)
        {
            _shippingOptionService = shippingOptionService;
        }

        /// <summary>
        /// Invokes the view component to add buttons to the order shipment details page
        /// </summary>
        /// <param name="widgetZone">Admin widget zone identifier</param>
        /// <param name="additionalData">Shipment model data</param>
        /// <returns>View component result</returns>
        public async Task<IViewComponentResult> InvokeAsync(string widgetZone, object additionalData)
        {
            if (widgetZone != AdminWidgetZones.OrderShipmentDetailsButtons)
                return Content("");

            if (additionalData is not ShipmentModel shipment)
                return Content("");

            bool isDPD = await _shippingOptionService.IsDPDShippingMethodByOrderIdAsync(shipment.OrderId);

            if (isDPD)
                return View("~" + 
                    DPDDefaults.PluginPath + "/Presentation/Views/Admin/Shipment/_DPDPrintLabelButton.cshtml", shipment);

            return Content("");
        }
    }
}
