/*
 * Carries the values read from one email, each one nullable, with the payment time kept as a
 * string rather than the DateTime used on ProcessedEmail.
 */
namespace Fendalia.Plugin.Misc.PairingPaymentsCeskaSporitelna.Core.Domain;

public class ParsedEmail
{
    public string? MessageId { get; set; }
    public string? OrderNumber { get; set; }
    public decimal? Amount { get; set; }
    public string? PaymentDateTime { get; set; }
    public string? Subject { get; set; }
}
