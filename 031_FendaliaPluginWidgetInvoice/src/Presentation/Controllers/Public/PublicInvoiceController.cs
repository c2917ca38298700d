/*
 * Lets a storefront customer download the invoice PDF for one of their own orders. An unknown
 * order, or one owned by another customer, gets Forbid, and a missing file gets NotFound.
 */
using Fendalia.Plugin.Widget.Invoice.Presentation.Models;
using Fendalia.Plugin.Widget.Invoice.Services.Interfaces;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Services.Orders;
using Nop.Web.Framework.Controllers;

namespace Fendalia.Plugin.Widget.Invoice.Presentation.Controllers.Public
{
    public class PublicInvoiceController : BasePluginController
    {
        private readonly IOrderService _orderService;
        private readonly IWorkContext _workContext;
        private readonly IInvoiceFileService _invoiceFileService;

        public PublicInvoiceController(IOrderService orderService, IWorkContext workContext, IInvoiceFileService invoiceFileService)
        {
            _orderService = orderService;
            _workContext = workContext;
            _invoiceFileService = invoiceFileService;
        }

        [HttpGet]
        public async Task<IActionResult> DownloadByOrder(int orderId)
        {
            var order = await _orderService.GetOrderByIdAsync(orderId);
            var customer = await _workContext.GetCurrentCustomerAsync();
            // Ownership is checked before the file service is called, so another customer's order
            // never reaches PDF lookup or regeneration. A null customer gives a null id, which no
            // order's CustomerId equals.
            if (order == null || order.CustomerId != customer?.Id)
            {
                return Forbid();
            }

            var result = await _invoiceFileService.GetInvoicePdfForOrderAsync(orderId);
            if (result is not { HasFile: true })
            {
                return NotFound();
            }

            return File(result.FileBytes, "application/pdf", result.FileName);
        }
    }
}
