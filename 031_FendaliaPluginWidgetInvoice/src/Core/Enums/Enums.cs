/*
 * Lists the VAT regimes and document lifecycle states that InvoiceEntity properties are typed with
 * and store as numbers.
 */
namespace Fendalia.Plugin.Widget.Invoice.Core.Enums
{
    public enum VatRegime
    {
        Domestic = 0,
        EU = 1,
        OSS = 2,
        ReverseCharge = 3,
        OutsideEU = 4
    }

    public enum InvoiceDocumentStatus
    {
        Draft = 0,
        Issued = 1,
        Sent = 2,
        Downloaded = 3,
        Paid = 4,
        Cancelled = 5
    }
}
