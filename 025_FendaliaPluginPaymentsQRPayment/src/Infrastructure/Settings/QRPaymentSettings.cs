/*
 * Holds the plugin's stored configuration, handled by nopCommerce's settings mechanism as an
 * ISettings type and deleted when the plugin is uninstalled.
 */
namespace Fendalia.Plugin.Payments.QRPayment.Infrastructure.Settings;

public class QRPaymentSettings : global::Nop.Core.Configuration.ISettings
{
    public bool PaymentMethodEnabled { get; set; }

    public bool ShowInstructionsAfterOrder { get; set; }

    public bool ShowInstructionsInOrderDetail { get; set; }

    public bool UseQR { get; set; }

    public bool ShowQRAfterOrder { get; set; }

    public bool ShowQRInOrderDetail { get; set; }

    /// <summary>
    /// Chooses which order-details widget zone the plugin registers in; the checkout-completed zone
    /// is added either way.
    /// </summary>
    public bool UseFallbackWidgetZone { get; set; }

    public string QRSize { get; set; }

    public string QRMessage { get; set; }

    public string MethodName { get; set; }

    public string ShortDescription { get; set; }

    public string MethodDescription { get; set; }

    public string CheckoutInfo { get; set; }

    public string AdditionalInfo { get; set; }

    public bool SkipInfo { get; set; }

    public string BankAccountNumber { get; set; }

    public string BankCode { get; set; }

    public string ReceiverName { get; set; }

    public bool AllowFee { get; set; }

    /// <summary>
    /// Stored as text and used only when AllowFee is true; the plugin parses it with the invariant
    /// culture and treats any value it cannot parse as zero.
    /// </summary>
    public string Fee { get; set; }
}
