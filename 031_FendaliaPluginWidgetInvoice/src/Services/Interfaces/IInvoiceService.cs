/*
 * Declares the invoice service contract: finding and creating invoices per order, reserving
 * numbers per store, getting and updating PDFs, and building display numbers and series from a
 * mask.
 */
using Fendalia.Plugin.Widget.Invoice.Core.Domain;
using Nop.Core.Domain.Orders;
using System;
using System.Threading.Tasks;

namespace Fendalia.Plugin.Widget.Invoice.Services.Interfaces
{
    public interface IInvoiceService
    {
        Task<InvoiceEntity> GetByIdAsync(int id);

        Task<InvoiceEntity> GetByOrderIdAsync(int orderId);
        Task<bool> HasInvoiceEntityForOrderAsync(int orderId);
        /// <summary>
        /// There are two ways to create an invoice: from an order id or from an already loaded
        /// Order. The issuer id and name are optional and default to null.
        /// </summary>
        Task<InvoiceEntity> CreateForOrderIdAsync(int orderId, int? issuedByCustomerId = null, string? issuedByName = null);
        Task<InvoiceEntity> CreateForOrderAsync(Order order, int? issuedByCustomerId = null, string? issuedByName = null);
        // --- Numbering
        Task<(string Series, int Number, string Display)> ReserveNextNumberAsync(int storeId);
        Task<byte[]> GetPdfAsync(int InvoiceEntityId, bool regenerateIfMissing = true);
        Task UpdatePdfAsync(int InvoiceEntityId);
        /// <summary>
        /// The UTC time is passed in with the mask and counter rather than read inside, as
        /// ExtractSeries below also does.
        /// </summary>
        string BuildDisplayNumber(string mask, int nextNumber, DateTime utcNow);
        string ComputeNextNumberPreview(string mask, int nextNumber);
        int ComputeNextNumberCandidate(string mask, int configuredNext, int storeScope);

        string ExtractSeries(string mask, DateTime utcNow);
    }
}
