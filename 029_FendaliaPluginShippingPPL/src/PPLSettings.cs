/*
 * Per-store configuration for the plugin, saved and loaded through the nopCommerce setting
 * service. InstallAsync seeds its first values, and the rate lookup reads it for each store.
 */
using Fendalia.Plugin.Shipping.PPL.Models.Enums;
using Nop.Core.Configuration;

namespace Fendalia.Plugin.Shipping.PPL;

public class PPLSettings: ISettings
{
    public bool ShippingEnabled { get; set; }
    public string? ApiUrl { get; set; }
    public string? ClientID { get; set; }
    public string? ClientSecret { get; set; }
    /// <summary>
    /// A whole number; the rate lookup adds it once to the summed weight when any product weighs
    /// zero or less.
    /// </summary>
    public int DefaultWeight { get; set; }
    public decimal DefaultHeight { get; set; }
    public decimal DefaultWidth { get; set; }
    public decimal DefaultLength { get; set; }
    public string? CashOnDeliveryPaymentMethod { get; set; }
    public CheckoutWidgetMode CheckoutWidget { get; set; }
}
