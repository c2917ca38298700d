/*
 * Looks up the invoice for an order and returns its PDF bytes with a download file name. Finding,
 * storing and generating the PDF are left to the invoice service.
 */
using Fendalia.Plugin.Widget.Invoice.Presentation.Models;
using Fendalia.Plugin.Widget.Invoice.Services.Interfaces;

namespace Fendalia.Plugin.Widget.Invoice.Services.Implementations;

public class InvoiceFileService : IInvoiceFileService
{
    private readonly IInvoiceService _invoiceService;

    public InvoiceFileService(IInvoiceService invoiceService)
    {
        _invoiceService = invoiceService;
    }

    /// <summary>
    /// Returns null when the order has no invoice, despite the non-nullable return type, so callers
    /// must check for it. regenerateIfMissing is passed through to the PDF lookup unchanged.
    /// </summary>
    public async Task<InvoiceFileResult> GetInvoicePdfForOrderAsync(int orderId, bool regenerateIfMissing = true)
    {
        var invoice = await _invoiceService.GetByOrderIdAsync(orderId);

        if (invoice == null)
            return null!;

        var bytes = await _invoiceService.GetPdfAsync(invoice.Id, regenerateIfMissing: regenerateIfMissing);
        // For example, order 42 with a blank stored file name gets "invoice_42.pdf".
        var fileName = string.IsNullOrWhiteSpace(invoice.PdfFileName)
            ? $"invoice_{orderId}.pdf"
            : invoice.PdfFileName;

        return new InvoiceFileResult
        {
            FileBytes = bytes,
            FileName = fileName
        };
    }
}
