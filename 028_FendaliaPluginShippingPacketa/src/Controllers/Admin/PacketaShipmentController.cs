/*
 * Backs the admin screens for Packeta shipments of an order. One action fills a partial view from
 * the newest linked Packeta record plus order, customer and address data. Another takes that form
 * back and writes the edited values onto the order's newest Packeta record. A third fetches a PDF
 * label from the Packeta SOAP API, or redirects to the standard packaging slip when API
 * credentials are missing. Dimensions go through PackageDimensions.ToMillimeters for display and
 * ToMeters before saving, so the two conversions must stay inverse.
 */
using System;
using System.Globalization;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;
using Fendalia.Plugin.Shipping.Packeta.Helpers;
using Fendalia.Plugin.Shipping.Packeta.Models.Enums;
using Fendalia.Plugin.Shipping.Packeta.Services;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Shipping;
using Nop.Data;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Customers;
using Nop.Services.Logging;
using Nop.Services.Orders;
using Nop.Services.Shipping;
using Nop.Web.Areas.Admin.Models.Orders;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;

namespace Fendalia.Plugin.Shipping.Packeta.Controllers.Admin
{
    /// <summary>
    /// Admin area and admin authorization apply to every action; the antiforgery filter validates
    /// the POST action, not the GET ones.
    /// </summary>
    [Area(AreaNames.ADMIN)]
    [AuthorizeAdmin]
    [AutoValidateAntiforgeryToken]
    public class PacketaShipmentController : BasePluginController
    {
        /// <summary>
        /// Plugin records keyed by OrderId; an order can have several, so each action picks the
        /// newest one by CreatedOnUtc or Id.
        /// </summary>
        private readonly IRepository<Domain.PacketaShipment> _packetaShipmentRepository;
        private readonly IPacketaShippingOptionService _packetaShippingOptionService;
        private readonly ILogger _logger;
        private readonly ISettingService _settingService;
        private readonly IStoreContext _storeContext;
        private readonly IOrderService _orderService;
        private readonly IAddressService _addressService;
        private readonly ICustomerService _customerService;
        private readonly IShipmentService _shipmentService;

        public PacketaShipmentController(ISettingService settingService,
            IPacketaShippingOptionService packetaShippingOptionService,
            IRepository<Domain.PacketaShipment> packetaShipmentRepository,
            ILogger logger,
            IStoreContext storeContext,
            IOrderService orderService,
            IAddressService addressService,
            ICustomerService customerService,
            IShipmentService shipmentService)
        {
            _packetaShipmentRepository = packetaShipmentRepository;
            _packetaShippingOptionService = packetaShippingOptionService;
            _logger = logger;
            _settingService = settingService;
            _storeContext = storeContext;
            _orderService = orderService;
            _addressService = addressService;
            _customerService = customerService;
            _shipmentService = shipmentService;
        }

        [HttpGet]
        public async Task<IActionResult> _ShipmentConfigurationPacketa(int orderId)
        {
            // Returns empty content for orders not shipped by Packeta, so the host page renders
            // nothing extra.
            if (!await _packetaShippingOptionService.IsPacketaShippingMethodByOrderIdAsync(orderId))
                return Content("");

            // Only records in LinkedToNopOrder status count here; records in other statuses are
            // ignored even if newer.
            Domain.PacketaShipment shipment = await _packetaShipmentRepository.Table
                .Where(x => x.OrderId == orderId && x.Status == PacketaPickupStatus.LinkedToNopOrder)
                .OrderByDescending(x => x.CreatedOnUtc)
                .FirstOrDefaultAsync();

            if (shipment == null)
                return Content("Packeta shipment was not found");

            var store = await _storeContext.GetCurrentStoreAsync();
            Order order = await _orderService.GetOrderByIdAsync(orderId);
            // The customer lookup is skipped when the order is missing, so order.CustomerId is
            // never read from null.
            Customer customer = order == null ? null : await _customerService.GetCustomerByIdAsync(order.CustomerId);

            if (order == null || customer == null)
                return Content("Order or customer was not found");

            string phone = string.Empty;
            string email = string.Empty;

            // Address values win over customer values; ?? falls back only on null, so an empty
            // string on the address is kept as it is.
            if (order.ShippingAddressId.HasValue)
            {
                var shippingAddress = await _addressService.GetAddressByIdAsync(order.ShippingAddressId.Value);
                phone = shippingAddress.PhoneNumber ?? customer.Phone;
                email = shippingAddress.Email ?? customer.Email;
            }
            else
            {
                phone = customer.Phone;
                email = customer.Email;
            }

            // Stored dimensions are converted with ToMillimeters before being shown;
            // SavePacketaShipmentData stores them back through ToMeters.
            var sizesCm = new PackageDimensions { Height = shipment.Height, Width = shipment.Width, Length = shipment.Length }
                .ToMillimeters();
            var packetaShipmentModel = new Models.PacketaShipmentModel
            {
                OrderId = orderId,
                PacketaCompanyName = store.CompanyName,
                PacketaRecipientName = $"{customer.FirstName} {customer.LastName}",
                PacketaPickupPointId = shipment.PickupPointId,
                PacketaPickupPointAddress = $"{shipment.Street}, {shipment.City}, {shipment.Zip}",
                PacketaPhone = phone,
                PacketaEmail = email,
                PacketaEshopId = store.Id.ToString(),
                PacketaShippingPrice = Math.Round(shipment.ShippingPrice, 2),
                PacketaCurrency = shipment.Currency ?? order.CustomerCurrencyCode,
                PacketaUseCashOnDelivery = shipment.UseCashOnDelivery,
                PacketaCashOnDeliveryAmount = Math.Round((decimal?)shipment.CashOnDeliveryAmount ?? order.OrderTotal, 2),
                PacketaWeight = shipment.Weight,
                PacketaSpecifyDimensions = shipment.SpecifyDimensions,
                PacketaLength = sizesCm.Length,
                PacketaWidth = sizesCm.Width,
                PacketaHeight = sizesCm.Height,
                PacketaNote = shipment.Note
            };

            // The view path is rooted with "~" so it resolves from the application root under the
            // plugin folder.
            return PartialView("~" + PacketaDefaults.PluginPath + "/Views/Admin/Shipment/_PacketaShipmentConfiguration.cshtml", packetaShipmentModel);
        }

        /// <summary>
        /// Only OrderId is taken from the bound ShipmentModel; every Packeta value is read by name
        /// from the raw form.
        /// </summary>
        [HttpPost]
        public async Task<IActionResult> SavePacketaShipmentData(ShipmentModel model, IFormCollection form)
        {
            var packetaNote = form["PacketaNote"].FirstOrDefault();
            var currency = form["PacketaCurrency"].FirstOrDefault();
            // A missing or unparsable checkbox value counts as false; only the first posted value
            // for the key is used.
            var useCod = bool.TryParse(form["PacketaUseCashOnDelivery"].FirstOrDefault(), out var codVal) && codVal;
            var specifyDims = bool.TryParse(form["PacketaSpecifyDimensions"].FirstOrDefault(), out var dimVal) && dimVal;

            // Commas become dots before an invariant parse, so "12,5" reads as 12.5; a missing or
            // unparsable value becomes 0, and "1,234.5" turns into "1.234.5", which fails and also
            // gives 0.
            var shippingPrice = decimal.TryParse(NormalizeDecimalSeparator(form["PacketaShippingPrice"].FirstOrDefault()), NumberStyles.Any, CultureInfo.InvariantCulture,
                out var sp)  ? sp : 0.0m;
            var codAmount = decimal.TryParse(NormalizeDecimalSeparator(form["PacketaCashOnDeliveryAmount"].FirstOrDefault()), NumberStyles.Any, CultureInfo.InvariantCulture,
                out var codA) ? codA : 0.0m;
            var weight = decimal.TryParse(NormalizeDecimalSeparator(form["PacketaWeight"].FirstOrDefault()), NumberStyles.Any, CultureInfo.InvariantCulture,
                out var w) ? w : 0.0m;
            var height = decimal.TryParse(NormalizeDecimalSeparator(form["PacketaHeight"].FirstOrDefault()), NumberStyles.Any, CultureInfo.InvariantCulture,
                out var h) ? h : 0.0m;
            var width = decimal.TryParse(NormalizeDecimalSeparator(form["PacketaWidth"].FirstOrDefault()), NumberStyles.Any, CultureInfo.InvariantCulture,
                out var wd) ? wd : 0.0m;
            var length = decimal.TryParse(NormalizeDecimalSeparator(form["PacketaLength"].FirstOrDefault()), NumberStyles.Any, CultureInfo.InvariantCulture,
                out var l) ? l : 0.0m;

            // Unlike the GET action, this picks the newest record by Id regardless of status.
            var packetaShipment = await _packetaShipmentRepository.Table
                .Where(p => p.OrderId == model.OrderId)
                .OrderByDescending(s => s.Id)
                .FirstOrDefaultAsync();

            // With no record for the order nothing is written, yet the response still reports
            // success.
            if (packetaShipment != null)
            {
                // The posted values pass through ToMeters before storage; the GET action converts
                // them back with ToMillimeters.
                var sizesM = new PackageDimensions { Length = length, Width = width, Height = height }.ToMeters();

                packetaShipment.Note = packetaNote;
                packetaShipment.ShippingPrice = shippingPrice;
                packetaShipment.Currency = currency;
                packetaShipment.UseCashOnDelivery = useCod;
                packetaShipment.CashOnDeliveryAmount = codAmount;
                packetaShipment.Weight = weight;
                packetaShipment.SpecifyDimensions = specifyDims;
                packetaShipment.Height = sizesM.Height;
                packetaShipment.Width = sizesM.Width;
                packetaShipment.Length = sizesM.Length;

                await _packetaShipmentRepository.UpdateAsync(packetaShipment, true);
            }

            return Ok(new { success = true });
        }

        /// <summary>
        /// Streams a PDF label for a nop shipment from the Packeta SOAP API, or falls back to the
        /// admin packaging slip.
        /// </summary>
        [HttpGet]
        public async Task<IActionResult> PrintLabel(int shipmentId)
        {
            var storeId = (await _storeContext.GetCurrentStoreAsync()).Id;
            var settings = (await _settingService.LoadSettingAsync<PacketaSettings>(storeId));

            var shipment = await _shipmentService.GetShipmentByIdAsync(shipmentId);

            if (shipment == null)
                return NotFound();

            // If any of URL, key or password is empty, the regular packaging slip PDF is produced
            // instead of a Packeta label.
            if (string.IsNullOrEmpty(settings.ApiUrl) || string.IsNullOrEmpty(settings.ApiKey) || string.IsNullOrEmpty(settings.ApiPassword))
                return RedirectToAction("PdfPackagingSlip", "Order", new { area = "Admin", shipmentId = shipmentId });

            // Records still in Created or LinkedToNopOrder status are excluded; the newest
            // remaining record by Id is used.
            var packetaShipment = await _packetaShipmentRepository.Table
                .Where(s => s.OrderId == shipment.OrderId && s.Status != PacketaPickupStatus.Created && s.Status != PacketaPickupStatus.LinkedToNopOrder)
                .OrderByDescending(s => s.Id)
                .FirstOrDefaultAsync();

            // Both a Packeta packet id and a tracking number on the nop shipment are required
            // before the API is called.
            if (packetaShipment == null || string.IsNullOrEmpty(packetaShipment.PacketaPacketId) || string.IsNullOrEmpty(shipment.TrackingNumber))
                return NotFound();

            try
            {
                // The whole PDF arrives in one SOAP message, and WCF's default 65536-byte receive
                // limit would reject larger labels.
                var binding = new BasicHttpsBinding
                {
                    MaxReceivedMessageSize = int.MaxValue
                };
                var endpointAddress = new EndpointAddress(settings.ApiUrl);

                var soapClient = new PacketaSoapService.PacketeryClient(binding, endpointAddress);
                // The label format setting is mapped to the string the Packeta API expects.
                var labelFormat = settings.LabelFormat.ToPacketaApiString();
                var pdfLabelData = await soapClient.packetLabelPdfAsync(settings.ApiPassword, packetaShipment.PacketaPacketId, labelFormat, 0);

                // The download is named after the packet id, e.g. packet id Z123 gives
                // PacketaPackage_Z123.pdf.
                return File(pdfLabelData.packetLabelPdfResult, MimeTypes.ApplicationPdf,
                                $"PacketaPackage_{packetaShipment.PacketaPacketId}.pdf");

            }
            catch (Exception ex)
            {
                // Any failure, from endpoint creation to the SOAP call, is logged and reported as
                // plain text with a success status code.
                await _logger.ErrorAsync("Packeta - Error generating packeta label", ex);
                return Content("Failed to generate packeta label " + ex.Message);
            }
        }

        /// <summary>
        /// Lets both comma and dot work as decimal separator; null becomes an empty string, which
        /// decimal.TryParse rejects, so callers fall back to 0.
        /// </summary>
        internal static string NormalizeDecimalSeparator(string input)
        {
            return input?.Replace(',', '.') ?? "";
        }
    }
}
