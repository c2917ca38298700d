using Fendalia.Plugin.Shipping.DPD.Models.Enums;
using Nop.Core.Configuration;

namespace Fendalia.Plugin.Shipping.DPD;

public class DPDSettings : ISettings
{
    public bool ShippingEnabled { get; set; }
    public string? GeoApiURL { get; set; }
    public string? ClientNumber { get; set; }
    public string? ApiKey { get; set; }

    // Shipping options
    public int DefaultWeight { get; set; }
    /// <summary>
    /// Defaults are used in place of missing product measurements when package dimensions are
    /// computed.
    /// </summary>
    public decimal DefaultHeight { get; set; }
    public decimal DefaultWidth { get; set; }
    public decimal DefaultLength { get; set; }

    /// <summary>
    /// Settings are loaded per store, so each store can hold its own values.
    /// </summary>
    public string? CashOnDeliveryPaymentMethod { get; set; }

    // Checkout options

    /// <summary> Which mode/mechanism of the Checkout Widget to use - catching method or embedded/linked version </summary>
    public CheckoutWidgetMode CheckoutWidget { get; set; }
}
