/*
 * Holds a payment-creation response: a result code, an optional message, a transaction id and an
 * optional redirect URL.
 */
namespace Fendalia.Plugin.Payments.Comgate.Presentation.Models;

public record CreatePaymentModel
{
    public int Code { get; set; }
    public string? Message { get; set; }
    public string TransId { get; set; }
    public string? Redirect { get; set; }
}
