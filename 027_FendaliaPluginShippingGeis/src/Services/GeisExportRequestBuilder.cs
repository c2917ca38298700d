/*
 * Turns a stored Geis shipment row and its order into a G-Service ExportRequest. The method makes
 * two lookups: the recipient address by the order's shipping address id, and the sender's country
 * code. Every other value is copied from the row, the order, the passed sender address or the
 * settings. Cash on delivery, weight and dimensions each fall back to fixed values or settings
 * defaults according to the row's own flags.
 */
using Fendalia.Plugin.Shipping.Geis.Domain;
using GServiceProd;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Orders;
using Nop.Services.Common;
using Nop.Services.Directory;

namespace Fendalia.Plugin.Shipping.Geis.Services;

/// <summary>
/// Builds the G-Service export of one shipment: sender from the shop's origin address, recipient
/// from the checkout record (address) and the order's shipping address (name and contact), package
/// data from the record as edited in admin, with the settings' defaults where it has none.
/// </summary>
public class GeisExportRequestBuilder : IGeisExportRequestBuilder
{
    /// <summary>
    /// Every export built here is sent on this one channel.
    /// </summary>
    private const int DistributionChannel = 2;
    private readonly IAddressService _addressService;
    private readonly ICountryService _countryService;

    public GeisExportRequestBuilder(IAddressService addressService, ICountryService countryService)
    {
        _addressService = addressService;
        _countryService = countryService;
    }

    public async Task<ExportRequest> BuildAsync(global::Nop.Core.Domain.Shipping.Shipment nopShipment, Order order,
        GeisShipment geisRow, Address sender, GeisSettings settings)
    {
        // An order without a shipping address leaves recipient null. The delivery name then
        // becomes " " trimmed to an empty string, and phone and email become null.
        var recipient = order.ShippingAddressId.HasValue ? await _addressService.GetAddressByIdAsync(order.ShippingAddressId.Value) : null;

        // Worked examples. A row weight of 0 sends settings.DefaultWeight. A COD amount of 1200
        // with UseCashOnDelivery off sends 0 and a null currency. Turning SpecifyDimensions off
        // replaces all three dimensions with the defaults at once. The delivery street, city, zip
        // and country come from the checkout row, while the name, phone and email come from the
        // order's address: a blank company with names A and B gives "A B". The pickup date is
        // today's UTC date, which near midnight can differ from the local date.
        return new ExportRequest
        {
            DistributionChannel = DistributionChannel,
            PickUpDate = DateTime.UtcNow.Date,
            Reference = order.CustomOrderNumber,
            Note = geisRow.Note,
            CoDValue = geisRow.UseCashOnDelivery ? geisRow.CashOnDeliveryAmount : 0,
            CoDCurrency = geisRow.UseCashOnDelivery ? geisRow.Currency : null,
            Weight = geisRow.Weight > 0 ? geisRow.Weight : settings.DefaultWeight,
            Length = geisRow.SpecifyDimensions ? geisRow.Length : settings.DefaultLength,
            Width = geisRow.SpecifyDimensions ? geisRow.Width : settings.DefaultWidth,
            Height = geisRow.SpecifyDimensions ? geisRow.Height : settings.DefaultHeight,
            SenderAddress = new ExportAddress
            {
                Name = sender.Company,
                Street = sender.Address1,
                City = sender.City,
                ZipCode = sender.ZipPostalCode,
                Country = await CountryIsoAsync(sender.CountryId),
                Phone = sender.PhoneNumber,
                Email = sender.Email
            },
            DeliveryAddress = new ExportAddress
            {
                Name = string.IsNullOrWhiteSpace(recipient?.Company)
                    ? $"{recipient?.FirstName} {recipient?.LastName}".Trim()
                    : recipient.Company,
                Street = geisRow.Street,
                City = geisRow.City,
                ZipCode = geisRow.Zip,
                Country = geisRow.Country,
                Phone = recipient?.PhoneNumber,
                Email = recipient?.Email
            }
        };
    }

    /// <summary>
    /// A null or non-positive id returns null without a lookup. An id with no country also yields
    /// null.
    /// </summary>
    private async Task<string?> CountryIsoAsync(int? countryId) =>
        countryId is > 0 ? (await _countryService.GetCountryByIdAsync(countryId.Value))?.TwoLetterIsoCode : null;
}
