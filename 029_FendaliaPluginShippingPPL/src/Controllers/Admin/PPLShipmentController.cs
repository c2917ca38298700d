/*
 * Admin endpoints for the pickup-point shipment row stored per order: showing it, editing it, and
 * printing its label. _ShipmentConfigurationPPL reads the newest row linked to the order and fills
 * a partial-view form, taking contact data from the shipping address or the customer.
 * SavePPLShipmentData reads that form back from raw form fields and overwrites the newest row for
 * the order. Dimensions go out through ToMillimeters for display and come back through ToMeters on
 * save, so the two helpers must stay inverses. PrintLabel needs stored API credentials and a row
 * that has moved past linking, then returns the PDF the API service generates for its batch.
 */
using Fendalia.Plugin.Shipping.PPL.Domain;
using Fendalia.Plugin.Shipping.PPL.Helpers;
using Fendalia.Plugin.Shipping.PPL.Models;
using Fendalia.Plugin.Shipping.PPL.Models.Enums;
using Fendalia.Plugin.Shipping.PPL.Services;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Primitives;
using Nop.Core;
using Nop.Core.Domain.Shipping;
using Nop.Data;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Customers;
using Nop.Services.Orders;
using Nop.Services.Shipping;
using Nop.Web.Areas.Admin.Models.Orders;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace Fendalia.Plugin.Shipping.PPL.Controllers.Admin
{
    /// <summary>
    /// Admin-only controller in the admin area, so its routes and partial views sit beside the
    /// order pages.
    /// </summary>
    [AuthorizeAdmin]
    [Area(AreaNames.ADMIN)]
    public class PPLShipmentController : BasePluginController
    {
        private readonly IRepository<PPLShipment> _PPLShipmentRepository;
        private readonly IPPLShippingOptionService _PPLShippingOptionService;
        private readonly IPPLApiService _PPLApiService;
        private readonly IAddressService _addressService;
        private readonly IOrderService _orderService;
        private readonly ICustomerService _customerService;
        private readonly IStoreContext _storeContext;
        private readonly IShipmentService _shipmentService;
        private readonly ISettingService _settingService;

        public PPLShipmentController(IRepository<PPLShipment> PPLShipmentRepository,
            IPPLShippingOptionService PPLShippingOptionService,
            IPPLApiService PPLApiService,
            IAddressService addressService,
            IOrderService orderService,
            ICustomerService customerService,
            IStoreContext storeContext,
            IShipmentService shipmentService,
            ISettingService settingService)
        {
            this._PPLShipmentRepository = PPLShipmentRepository;
            _PPLShippingOptionService = PPLShippingOptionService;
            _PPLApiService = PPLApiService;
            _addressService = addressService;
            _storeContext = storeContext;
            _orderService = orderService;
            _customerService = customerService;
            _shipmentService = shipmentService;
            _settingService = settingService;
        }

        [HttpGet]
        public async Task<IActionResult> _ShipmentConfigurationPPL(int orderId)
        {
            // An empty result lets the host order page render nothing for orders that use another
            // shipping method.
            if (!await _PPLShippingOptionService.IsPPLShippingMethodByOrderIdAsync(orderId))
                return Content(null);

            // Only rows in the LinkedToNopOrder state count here; if several exist, the most
            // recently created one is shown.
            var shipment = await _PPLShipmentRepository.Table
                .Where(x => x.OrderId == orderId && x.Status == PickupPointStatus.LinkedToNopOrder)
                .OrderByDescending(x => x.CreatedOnUtc)
                .FirstOrDefaultAsync();

            if (shipment == null)
                return Content("Zásilka PPL nenalezena.");

            var store = await _storeContext.GetCurrentStoreAsync();
            var order = await _orderService.GetOrderByIdAsync(orderId);
            var customer = await _customerService.GetCustomerByIdAsync(order.CustomerId);

            if (order == null || customer == null)
                return Content("Objednávka nebo zákazník nenalezen.");

            string phone = "";
            string email = "";

            // Each contact value falls back to the customer only when the address value is null;
            // an empty string on the address is kept as it is.
            if (order.ShippingAddressId != null)
            {
                var shipmentAddress = await _addressService.GetAddressByIdAsync(order.ShippingAddressId.Value);

                phone = shipmentAddress.PhoneNumber ?? customer.Phone;
                email = shipmentAddress.Email ?? customer.Email;
            }
            else
            {
                phone = customer.Phone;
                email = customer.Email;
            }

            // Stored dimensions are converted before display, and SavePPLShipmentData converts the
            // edited values back with ToMeters.
            var convertedDimensions = ShippingDimensionHelper.ToMillimeters(new PackageDimensions
            {
                Height = shipment.Height,
                Width = shipment.Width,
                Length = shipment.Length
            });

            // Prices are rounded to two places for the form, and the currency falls back to the
            // order's customer currency when the row has none.
            var model = new PPLShipmentModel
            {
                OrderId = orderId,
                PPLCompanyName = store.CompanyName,
                PPLRecipientName = customer.FirstName + " " + customer.LastName,
                PPLPickupPointId = shipment.PickupPointId,
                PPLPickupPointAddress = $"{shipment.Street}, {shipment.City}, {shipment.Zip}",
                PPLPhone = phone,
                PPLEmail = email,
                PPLEshopId = store.Id.ToString(),
                PPLShippingPrice = Math.Round(shipment.ShippingPrice, 2),
                PPLCurrency = shipment.Currency ?? order.CustomerCurrencyCode,
                PPLUseCashOnDelivery = shipment.UseCashOnDelivery,
                PPLCashOnDeliveryAmount = Math.Round(shipment.CashOnDeliveryAmount, 2),
                PPLWeight = shipment.Weight,
                PPLSpecifyDimensions = shipment.SpecifyDimensions,
                PPLLength = convertedDimensions.Length,
                PPLWidth = convertedDimensions.Width,
                PPLHeight = convertedDimensions.Height,
                PPLNote = shipment.Note
            };

            // The view path is built from the plugin path, so it resolves under the plugin folder
            // rather than the host's views.
            return PartialView("~" + PPLDefaults.PluginPath + "/Views/Admin/Shipment/_PPLShipmentConfiguration.cshtml", model);
        }

        [HttpPost]
        public async Task<IActionResult> SavePPLShipmentData(ShipmentModel model, IFormCollection form)
        {
            // Each field takes the first submitted value, so if a checkbox posts both "true" and a
            // hidden "false", the first value decides.
            string note = form["PPLNote"].FirstOrDefault();
            string currency = form["PPLCurrency"].FirstOrDefault()!;
            // Anything other than a parsable true, including a missing field, becomes false.
            bool useCod = bool.TryParse(form["PPLUseCashOnDelivery"].FirstOrDefault(), out var parsedCod) && parsedCod;
            bool specifyDims = bool.TryParse(form["PPLSpecifyDimensions"].FirstOrDefault(), out var parsedSpecifyDims) && parsedSpecifyDims;
            // Numbers are parsed with the invariant culture after commas become dots, so "12,50"
            // gives 12.50; a missing, empty or unparsable field, such as "1.234,5" becoming
            // "1.234.5", gives 0.
            decimal shippingPrice = decimal.TryParse(NormalizeDecimal(form["PPLShippingPrice"].FirstOrDefault()), NumberStyles.Any, CultureInfo.InvariantCulture, out var parsedPrice) ? parsedPrice : 0M;
            decimal codAmount = decimal.TryParse(NormalizeDecimal(form["PPLCashOnDeliveryAmount"].FirstOrDefault()), NumberStyles.Any, CultureInfo.InvariantCulture, out var parsedCodAmount) ? parsedCodAmount : 0M;
            decimal weight = decimal.TryParse(NormalizeDecimal(form["PPLWeight"].FirstOrDefault()), NumberStyles.Any, CultureInfo.InvariantCulture, out var parsedWeight) ? parsedWeight : 0M;
            decimal height = decimal.TryParse(NormalizeDecimal(form["PPLHeight"].FirstOrDefault()), NumberStyles.Any, CultureInfo.InvariantCulture, out var parsedHeight) ? parsedHeight : 0M;
            decimal width = decimal.TryParse(NormalizeDecimal(form["PPLWidth"].FirstOrDefault()), NumberStyles.Any, CultureInfo.InvariantCulture, out var parsedWidth) ? parsedWidth : 0M;
            decimal length = decimal.TryParse(NormalizeDecimal(form["PPLLength"].FirstOrDefault()), NumberStyles.Any, CultureInfo.InvariantCulture, out var parsedLength) ? parsedLength : 0M;

            // Unlike the display action, this picks the row with the highest Id for the order in
            // any status, so a later non-linked row would be the one updated.
            var shipment = await _PPLShipmentRepository.Table
                .Where(p => p.OrderId == model.OrderId)
                .OrderByDescending(s => s.Id)
                .FirstOrDefaultAsync();

            // With no row for the order, nothing is written, but the response below still reports
            // success.
            if (shipment != null)
            {
                var convertedDimensions = ShippingDimensionHelper.ToMeters(new PackageDimensions
                {
                    Length = length,
                    Width = width,
                    Height = height
                });

                shipment.Note = note;
                shipment.ShippingPrice = shippingPrice;
                shipment.Currency = currency;
                shipment.UseCashOnDelivery = useCod;
                shipment.CashOnDeliveryAmount = codAmount;
                shipment.Weight = weight;
                shipment.SpecifyDimensions = specifyDims;
                shipment.Height = convertedDimensions.Height;
                shipment.Width = convertedDimensions.Width;
                // Every editable field is overwritten, so a field left out of the posted form is
                // saved as null, false or 0.
                shipment.Length = convertedDimensions.Length;

                await _PPLShipmentRepository.UpdateAsync(shipment);
            }

            return Ok(new { Success = true });
        }

        /// <summary>
        /// Returns the carrier label PDF for a shop shipment, or falls back to the shop's own
        /// packaging slip.
        /// </summary>
        [HttpGet]
        public async Task<IActionResult> PrintLabel(int shipmentId)
        {
            var loadedShipment = await _shipmentService.GetShipmentByIdAsync(shipmentId);

            if (loadedShipment == null)
                return NotFound();

            int storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
            var PPLSettings = await _settingService.LoadSettingAsync<PPLSettings>(storeScope);

            // Without an API URL, client ID and client secret, the label cannot be requested, so
            // the standard packaging slip for the same shipment is used instead.
            if (string.IsNullOrEmpty(PPLSettings.ApiUrl) || string.IsNullOrEmpty(PPLSettings.ClientID) || string.IsNullOrEmpty(PPLSettings.ClientSecret))
                return RedirectToAction("PdfPackagingSlip", "Order", new { area = "Admin", shipmentId });


            // Rows still Created or only LinkedToNopOrder are skipped, so only rows in a later
            // state qualify; the newest by Id wins.
            var shipment = await _PPLShipmentRepository.Table
                .Where(s => s.OrderId == loadedShipment.OrderId && s.Status != PickupPointStatus.Created && s.Status != PickupPointStatus.LinkedToNopOrder)
                .OrderByDescending(s => s.Id)
                .FirstOrDefaultAsync();

            // The row needs a packet ID and a batch ID, and the shop shipment needs a tracking
            // number, before a label is requested; otherwise 404.
            if (shipment == null || string.IsNullOrEmpty(shipment.PPLPacketId) || string.IsNullOrEmpty(shipment.PPLBatchId) || string.IsNullOrEmpty(loadedShipment.TrackingNumber))
                return NotFound();

            // The label is requested by batch ID, while the file name uses the shop shipment's ID.
            var pdfBytes = await _PPLApiService.GenerateLabelAsync(shipment.PPLBatchId);

            return File(pdfBytes, MimeTypes.ApplicationPdf, $"PPL-label-{loadedShipment.Id}.pdf");
        }

        /// <summary>
        /// Turns a comma decimal separator into a dot for invariant parsing; null becomes an empty
        /// string, which then fails to parse and gives 0.
        /// </summary>
        private static string NormalizeDecimal(string? input) => input?.Replace(',', '.') ?? "";
    }
}
