/*
 * Contract that both download controllers call to get an order's invoice PDF, with
 * regenerateIfMissing defaulting to true.
 */
using Fendalia.Plugin.Widget.Invoice.Presentation.Models;
using System.Threading.Tasks;

namespace Fendalia.Plugin.Widget.Invoice.Services.Interfaces
{
    public interface IInvoiceFileService
    {
        Task<InvoiceFileResult> GetInvoicePdfForOrderAsync(int orderId, bool regenerateIfMissing = true);
    }
}
