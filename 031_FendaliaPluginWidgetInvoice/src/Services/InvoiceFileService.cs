/*
 * Looks up the invoice for an order and returns its PDF bytes with a download file name, or null
 * when the order has no invoice.
 */
using System.Threading.Tasks;
using Fendalia.Plugin.Widget.Invoice.Interfaces;
using Fendalia.Plugin.Widget.Invoice.Models;
using Fendalia.Plugin.Widget.Invoice.Services.Interfaces;

namespace Fendalia.Plugin.Widget.Invoice.Services
{
    public class InvoiceFileService : IInvoiceFileService
    {
        private readonly IInvoiceService _invoiceService;

        public InvoiceFileService(IInvoiceService invoiceService)
        {
            _invoiceService = invoiceService;
        }

        public async Task<InvoiceFileResult> GetInvoicePdfForOrderAsync(int orderId, bool regenerateIfMissing = true)
        {
            var invoice = await _invoiceService.GetByOrderIdAsync(orderId);

            if (invoice == null)
                return null;

            // regenerateIfMissing is passed through unchanged; the bytes are wrapped without a
            // check, so callers test HasFile before serving them.
            var fileBytes = await _invoiceService.GetPdfAsync(invoice.Id, regenerateIfMissing);

            // A blank stored name falls back to one built from the order id, e.g. order 42 gives
            // invoice_42.pdf.
            var fileName = string.IsNullOrWhiteSpace(invoice.PdfFileName)
                ? $"invoice_{orderId}.pdf"
                : invoice.PdfFileName;

            return new InvoiceFileResult
            {
                FileBytes = fileBytes,
                FileName = fileName
            };
        }
    }
}
