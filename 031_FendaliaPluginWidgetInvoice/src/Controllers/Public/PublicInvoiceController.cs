/*
 * Lets a storefront customer download the invoice PDF for one of their own orders. The action
 * fetches the order and the current customer and compares the order's CustomerId with the
 * customer's Id. It then asks the file service for the PDF, which may generate it when missing,
 * and returns it as a download or 404.
 */
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Services.Orders;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;
using Fendalia.Plugin.Widget.Invoice.Interfaces;

namespace Fendalia.Plugin.Widget.Invoice.Controllers.Public
{
    public class PublicInvoiceController : BasePluginController
    {
        private readonly IOrderService _orderService;
        private readonly IWorkContext _workContext;
        private readonly IInvoiceFileService _invoiceFileService;

        public PublicInvoiceController(
            IOrderService orderService,
            IWorkContext workContext,
            IInvoiceFileService invoiceFileService)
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

            // A missing order and another customer's order both return Forbid, so the response
            // does not reveal whether an order id exists.
            if (order is null || customer is null || order.CustomerId != customer.Id)
                return Forbid();

            // This runs only after the ownership check, so the PDF is never produced for a
            // non-owner.
            var result = await _invoiceFileService.GetInvoicePdfForOrderAsync(orderId);
            if(result==null || !result.HasFile)
                return NotFound();

            return File(result.FileBytes, "application/pdf", result.FileName);
        }
    }
}
