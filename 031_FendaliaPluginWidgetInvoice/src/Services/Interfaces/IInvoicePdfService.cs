/*
 * Declares the contract for asynchronously rendering an invoice entity into PDF bytes, with an
 * optional cancellation token.
 */
using Fendalia.Plugin.Widget.Invoice.Core.Domain;
using System.Threading;
using System.Threading.Tasks;

namespace Fendalia.Plugin.Widget.Invoice.Services.Interfaces
{
    public interface IInvoicePdfService
    {
        Task<byte[]> RenderAsync(InvoiceEntity invoice, CancellationToken ct = default);
    }
}
