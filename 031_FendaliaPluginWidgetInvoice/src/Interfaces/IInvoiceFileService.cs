using Fendalia.Plugin.Widget.Invoice.Models;

namespace Fendalia.Plugin.Widget.Invoice.Interfaces;

/// <summary>
/// Creates and downloads invoice pdf. Logic of functionality is based on offical invoice template, 
/// but could differ a lot for specific data.
/// </summary>
public interface IInvoiceFileService
{
    /// <summary>
    /// Returns the invoice PDF (from DB cache if present, otherwise generates on the fly).
    /// </summary>
    /// <param name="regenerateIfMissing">If true, (re)generates when missing and stores it.</param>
    Task<InvoiceFileResult?> GetInvoicePdfForOrderAsync(int orderId, bool regenerateIfMissing = true);
}
