/*
 * Carries an invoice PDF's bytes and file name, plus the order id and an invoice flag for the
 * order buttons view.
 */
namespace Fendalia.Plugin.Widget.Invoice.Presentation.Models
{
    public class InvoiceFileResult
    {
        public byte[] FileBytes { get; set; }
        public string FileName { get; set; }
        /// <summary>
        /// False when the bytes are null or zero-length.
        /// </summary>
        public bool HasFile => FileBytes is { Length: > 0 };
    }

    public class InvoiceOrderButtonsModel
    {
        public int OrderId { get; set; }
        public bool HasInvoice { get; set; }
    }
}
