/*
 * Declares integer-backed enums for invoice document states and VAT regimes, with each member's
 * underlying number set explicitly.
 */
namespace Fendalia.Plugin.Widget.Invoice.Models.Enums
{
    public enum InvoiceDocumentStatus
    {
        Draft = 0,
        Issued = 1,
        Sent = 2,
        Downloaded = 3,
        Paid = 4,
        Cancelled = 5
    }

    public enum VatRegime
    {
        Domestic = 0,
        EU = 1,
        OSS = 2,
        ReverseCharge = 3,
        OutsideEU = 4
    }
}
