/*
 * View data for an order's invoice buttons: the order id and whether an invoice exists.
 */
namespace Fendalia.Plugin.Widget.Invoice.Models
{
    public class InvoiceOrderButtonsModel
    {
        public int OrderId { get; set; }
        public bool HasInvoice { get; set; }
    }
}
