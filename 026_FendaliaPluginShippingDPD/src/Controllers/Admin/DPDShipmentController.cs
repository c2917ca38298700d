/*
 * Admin endpoints for the DPD shipment attached to an order: a configuration panel, a save action
 * for edits posted from it, and a label PDF download. The panel loads the newest DPD shipment
 * record linked to the order, fills contact details from the shipping address or customer, and
 * passes stored dimensions through ShippingDimensionHelper.ToMillimeters. Saving parses the posted
 * fields, passes dimensions back through ToMeters and updates the newest record for the order.
 * Label printing falls back to the standard packaging slip when DPD API settings are incomplete,
 * and otherwise asks the DPD API service for a PDF by tracking number.
 */
using System.Globalization;
using Fendalia.Plugin.Shipping.DPD.Domain;
using Fendalia.Plugin.Shipping.DPD.Helpers;
using Fendalia.Plugin.Shipping.DPD.Models;
using Fendalia.Plugin.Shipping.DPD.Models.Enums;
using Fendalia.Plugin.Shipping.DPD.Models.OrderExport;
using Fendalia.Plugin.Shipping.DPD.Models.PickupPointList;
using Fendalia.Plugin.Shipping.DPD.Services;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Nop.Core;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Shipping;
using Nop.Core.Domain.Stores;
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

namespace Fendalia.Plugin.Shipping.DPD.Controllers.Admin;

/// <summary>
/// Restricted to administrators and routed in the admin area; every action works on the plugin's
/// own DPDShipment rows matched to a nopCommerce order by OrderId.
/// </summary>
[AuthorizeAdmin]
[Area(AreaNames.ADMIN)]
public class DPDShipmentController : BasePluginController
{
    #region Fields

    /// <summary>
    /// Plugin table of DPD shipment records; an order can have several rows, so each query below
    /// picks one by ordering and taking the first.
    /// </summary>
    private readonly IRepository<DPDShipment> _dpdShipmentRepository;
    private readonly IDPDShippingOptionService _dpdShippingOptionService;
    private readonly IAddressService _addressService;
    private readonly IOrderService _orderService;
    private readonly ICustomerService _customerService;
    private readonly IStoreContext _storeContext;
    private readonly IShipmentService _shipmentService;
    private readonly IDPDApiService _dpdApiService;
    private readonly ISettingService _settingService;

    #endregion

    #region Ctor

    public DPDShipmentController(
        IRepository<DPDShipment> dpdShipmentRepository,
        IDPDShippingOptionService dpdShippingOptionService,
        IAddressService addressService,
        IOrderService orderService,
        ICustomerService customerService,
        IStoreContext storeContext,
        IShipmentService shipmentService,
        IDPDApiService dpdApiService,
        ISettingService settingService
    )
    {
        _dpdShipmentRepository = dpdShipmentRepository;
        _dpdShippingOptionService = dpdShippingOptionService;
        _addressService = addressService;
        _orderService = orderService;
        _customerService = customerService;
        _storeContext = storeContext;
        _shipmentService = shipmentService;
        _dpdApiService = dpdApiService;
        _settingService = settingService;
    }

    #endregion

    #region Shipment configuration panel


    /// <summary>
    /// Returns empty content for orders not shipped by a DPD method, so the admin order page shows
    /// no DPD panel for them.
    /// </summary>
    [HttpGet]
    public async Task<IActionResult> _ShipmentConfigurationDPD(int orderId)
    {
        if (!await _dpdShippingOptionService.IsDPDShippingMethodByOrderIdAsync(orderId))
            return Content(null);

        // Only rows with status LinkedToNopOrder count here, and the most recently created one
        // wins when there are several.
        var shipment = await _dpdShipmentRepository.Table
            .Where(x => x.OrderId == orderId && x.Status == PickupPointStatus.LinkedToNopOrder)
            .OrderByDescending(x => x.CreatedOnUtc)
            .FirstOrDefaultAsync();

        if (shipment is null)
            return Content("Zásilka DPD nenalezena.");

        var store = await _storeContext.GetCurrentStoreAsync();
        var order = await _orderService.GetOrderByIdAsync(orderId);
        var customer = await _customerService.GetCustomerByIdAsync(order.CustomerId);
        if (order == null || customer == null)
            return Content("Objednávka nebo zákazník nenalezen.");

        string phone = "";
        string email = "";

        // Phone and email come from the shipping address, with each one falling back to the
        // customer's own value when the address field is null.
        if (order.ShippingAddressId != null)
        {
            var shippingAddress = await _addressService.GetAddressByIdAsync(order.ShippingAddressId!.Value);
            phone = shippingAddress.PhoneNumber ?? customer.Phone;
            email = shippingAddress.Email ?? customer.Email;
        }
        else
        {
            phone = customer.Phone;
            email = customer.Email;
        }

        // Stored dimensions are converted for display; SaveDpdShipmentData applies ToMeters to the
        // posted values, so the two conversions must stay inverse to each other.
        var pkg = ShippingDimensionHelper.ToMillimeters(new PackageDimensions
        {
            Height = shipment.Height,
            Width = shipment.Width,
            Length = shipment.Length
        });

        // Prices are rounded to two decimals, and a zero stored cash-on-delivery amount is
        // replaced by the order total, e.g. stored 0 with order total 1234.567 shows 1234.57. A
        // null stored currency falls back to the order's customer currency code.
        var model = new DPDShipmentModel
        {
            OrderId = orderId,
            DPDCompanyName = store.CompanyName,
            DPDRecipientName = customer.FirstName + " " + customer.LastName,
            DPDPickupPointId = shipment.PickupPointId,
            DPDPickupPointAddress = $"{shipment.Street}, {shipment.City}, {shipment.Zip}",
            DPDPhone = phone,
            DPDEmail = email,
            DPDEshopId = store.Id.ToString(),
            DPDShippingPrice = Math.Round(shipment.ShippingPrice, 2),
            DPDCurrency = shipment.Currency ?? order.CustomerCurrencyCode,
            DPDUseCashOnDelivery = shipment.UseCashOnDelivery,
            DPDCashOnDeliveryAmount = Math.Round(shipment.CashOnDeliveryAmount != 0 ? shipment.CashOnDeliveryAmount : order.OrderTotal, 2),
            DPDWeight = shipment.Weight,
            DPDSpecifyDimensions = shipment.SpecifyDimensions,
            DPDLength = pkg.Length,
            DPDWidth = pkg.Width,
            DPDHeight = pkg.Height,
            DPDNote = shipment.Note
        };

        // The view is addressed by full path under the plugin folder, so moving the cshtml file
        // requires changing this string.
        return PartialView("~" + DPDDefaults.PluginPath + "/Views/Admin/Shipment/_DPDShipmentConfiguration.cshtml",
            model);
    }


    /// <summary>
    /// Reads the DPD values from the raw form collection rather than the bound ShipmentModel, whose
    /// only use here is OrderId.
    /// </summary>
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> SaveDpdShipmentData(ShipmentModel model, IFormCollection form)
    {
        var dpdNote = form["DPDNote"].FirstOrDefault();
        var dpdCurrency = form["DPDCurrency"].FirstOrDefault();
        // A missing or unparsable checkbox value becomes false, not an error.
        bool useCod = bool.TryParse(form["DPDUseCashOnDelivery"].FirstOrDefault(), out var cod) && cod;
        bool specifyDims = bool.TryParse(form["DPDSpecifyDimensions"].FirstOrDefault(), out var spec) && spec;

        // Each decimal field is normalized to a dot separator and parsed with the invariant
        // culture, so "12,50" and "12.50" both give 12.50; empty or unparsable input gives 0.
        decimal shippingPrice = decimal.TryParse(
            NormalizeDecimalSeparator(form["DPDShippingPrice"].FirstOrDefault()), NumberStyles.Any,
            CultureInfo.InvariantCulture, out var sp)
            ? sp
            : 0m;

        decimal codAmount = decimal.TryParse(
            NormalizeDecimalSeparator(form["DPDCashOnDeliveryAmount"].FirstOrDefault()), NumberStyles.Any,
            CultureInfo.InvariantCulture, out var cod2)
            ? cod2
            : 0m;

        decimal weight = decimal.TryParse(
            NormalizeDecimalSeparator(form["DPDWeight"].FirstOrDefault()), NumberStyles.Any,
            CultureInfo.InvariantCulture, out var w)
            ? w
            : 0m;

        decimal height = decimal.TryParse(NormalizeDecimalSeparator(form["DPDHeight"].FirstOrDefault()),
            NumberStyles.Any, CultureInfo.InvariantCulture, out var h)
            ? h
            : 0m;

        decimal width = decimal.TryParse(NormalizeDecimalSeparator(form["DPDWidth"].FirstOrDefault()),
            NumberStyles.Any, CultureInfo.InvariantCulture, out var wd)
            ? wd
            : 0m;
        decimal length = decimal.TryParse(NormalizeDecimalSeparator(form["DPDLength"].FirstOrDefault()),
            NumberStyles.Any, CultureInfo.InvariantCulture, out var l)
            ? l
            : 0m;

        // Unlike the panel, this picks the row with the highest Id regardless of status.
        var dpdShipping = await _dpdShipmentRepository.Table.Where(p => p.OrderId == model.OrderId)
            .OrderByDescending(s => s.Id).FirstOrDefaultAsync();

        // When the order has no DPD row nothing is saved, yet the action still answers with
        // success true.
        if (dpdShipping != null)
        {
            // All six posted values overwrite the stored ones, including zeros produced by failed
            // parsing.
            var pkg = ShippingDimensionHelper.ToMeters(new PackageDimensions
                { Length = length, Width = width, Height = height });
            dpdShipping.Note = dpdNote;
            dpdShipping.ShippingPrice = shippingPrice;
            dpdShipping.Currency = dpdCurrency;
            dpdShipping.UseCashOnDelivery = useCod;
            dpdShipping.CashOnDeliveryAmount = codAmount;
            dpdShipping.Weight = weight;
            dpdShipping.SpecifyDimensions = specifyDims;

            dpdShipping.Height = pkg.Height;
            dpdShipping.Width = pkg.Width;
            dpdShipping.Length = pkg.Length;

            await _dpdShipmentRepository.UpdateAsync(dpdShipping);
        }

        return Ok(new { success = true });
    }

    /// <summary>
    /// Streams a DPD label for a nopCommerce shipment, or redirects to the ordinary packaging slip
    /// when DPD cannot be used.
    /// </summary>
    [HttpGet]
    public async Task<IActionResult> PrintLabel(int shipmentId)
    {
        // Získání shipnoutí podle hodnoty z Nopu
        var shipment = await _shipmentService.GetShipmentByIdAsync(shipmentId);

        if (shipment == null)
            return NotFound();

        // Settings are loaded for the active store scope of the admin session.
        int storeId = await _storeContext.GetActiveStoreScopeConfigurationAsync();
        // If the geo API URL, API key or client number is empty, the standard packaging slip PDF
        // is produced instead of a DPD label.
        var settings = await _settingService.LoadSettingAsync<DPDSettings>(storeId);

        // checking the required API settings on DPD
        if (string.IsNullOrEmpty(settings.GeoApiURL) || string.IsNullOrEmpty(settings.ApiKey) ||
            string.IsNullOrEmpty(settings.ClientNumber))
            return RedirectToAction("PdfPackagingSlip", "Order", new { area = "Admin", shipmentId });

        // Only a row whose status is neither Created nor LinkedToNopOrder qualifies; the newest
        // such row by Id is used.
        var dpdShipping = await _dpdShipmentRepository.Table
            .Where(s => s.OrderId == shipment.OrderId
                        && s.Status != PickupPointStatus.Created
                        && s.Status != PickupPointStatus.LinkedToNopOrder)
            .OrderByDescending(s => s.Id)
            .FirstOrDefaultAsync();

        // A label needs both a stored DPD packet id and a tracking number on the nopCommerce
        // shipment; otherwise 404.
        if (dpdShipping == null || string.IsNullOrEmpty(dpdShipping.DPDPacketId) ||
            string.IsNullOrEmpty(shipment.TrackingNumber))
            return NotFound();

        // The label is requested by the shipment's tracking number; DPDPacketId is only checked
        // for presence above.
        var pdfBytes = await _dpdApiService.GenerateLabelPdfAsync(shipment.TrackingNumber);

        // The download name uses the nopCommerce shipment id, e.g. shipment 57 gives
        // dpd-label-57.pdf.
        return File(pdfBytes, MimeTypes.ApplicationPdf, $"dpd-label-{shipment.Id}.pdf");
    }

    #endregion

    #region Utilities

    /// <summary>
    /// Turns commas into dots so both separators parse under the invariant culture; null becomes an
    /// empty string, which the callers' TryParse rejects, leaving 0.
    /// </summary>
    internal static string NormalizeDecimalSeparator(string input)
    {
        return input?.Replace(',', '.') ?? "";
    }

    #endregion
}
