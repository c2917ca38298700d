/*
 * Carries the payment details and display flags used to show payment instructions and a QR code;
 * the amount and QR size are passed as text.
 */
using Nop.Web.Framework.Models;

namespace Fendalia.Plugin.Payments.QRPayment.Presentation.Models;

public record QRPaymentModel : BaseNopModel
{
    public string AccountNumber { get; set; }

    public string BankCode { get; set; }

    public string Amount { get; set; }

    public string Currency { get; set; }

    public string VS { get; set; }

    public string Message { get; set; }

    public string Size { get; set; }

    public bool ShowInstructionsAfterOrder { get; set; }

    public bool ShowInstructionsInOrderDetail { get; set; }

    public string CheckoutInfo { get; set; }

    public string AdditionalInfo { get; set; }

    public bool UseQR { get; set; }

    public bool ShowQRAfterOrder { get; set; }

    public bool ShowQRInOrderDetail { get; set; }

    /// <summary>
    /// IsPaid and CorrectMethodSelected are not computed here and hold whatever the code building
    /// the model assigns.
    /// </summary>
    public bool IsPaid { get; set; }

    public bool CorrectMethodSelected { get; set; }
}
