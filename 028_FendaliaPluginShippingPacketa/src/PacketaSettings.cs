using Fendalia.Plugin.Shipping.Packeta.Models.Enums;
using Nop.Core.Configuration;

namespace Fendalia.Plugin.Shipping.Packeta;

/// <summary>
/// Settings are loaded for each store, so every value here can be different in each store.
/// </summary>
public class PacketaSettings : ISettings
{
    public bool ShippingEnabled { get; set; }
    public string? ApiUrl { get; set; }
    public string? ApiKey { get; set; }
    public string? ApiPassword { get; set; }
    public string? ShopIdentifier { get; set; }
    /// <summary>
    /// DefaultWeight is whole units only, and it is added to the cart weight when any product
    /// weighs zero or less.
    /// </summary>
    public int DefaultWeight { get; set; }
    /// <summary>
    /// The default dimensions go to the package dimension calculation for items that have no size
    /// of their own.
    /// </summary>
    public decimal DefaultHeight { get; set; }
    public decimal DefaultWidth { get; set; }
    public decimal DefaultLength { get; set; }
    public int DefaultCountryId { get; set; }
    public bool UseDimensions { get; set; }
    /// <summary>
    /// When true, deleting a Packeta shipment in the admin goes ahead without the Packeta cancel
    /// call in the shipment filter. When false, the filter cancels it at Packeta and keeps the
    /// shop's shipment.
    /// </summary>
    public bool DeleteOnCancel { get; set; }
    public LabelFormat LabelFormat { get; set; }
    public string? CashOnDeliveryPaymentMethod { get; set; }
    public CheckoutWidgetMode CheckoutWidget { get; set; }
}
