/*
 * Handles admin actions on a single order's invoice, and both actions require the orders-view
 * permission. CreateForOrder creates an invoice only when none exists yet. Otherwise it shows a
 * warning; either way it redirects back to the order edit page. DownloadByOrder asks the file
 * service for the order's PDF and streams it. If there is no file, it shows an error and redirects
 * to the same order page.
 */
using Microsoft.AspNetCore.Mvc;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.Security;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;
using Fendalia.Plugin.Widget.Invoice.Interfaces;
using Fendalia.Plugin.Widget.Invoice.Services.Interfaces;

namespace Fendalia.Plugin.Widget.Invoice.Controllers.Admin
{
    [Area("Admin")]
    [AuthorizeAdmin(false)]
    [AutoValidateAntiforgeryToken]
    public class InvoiceOrderController : BasePluginController
    {
        private readonly IInvoiceService _invoiceService;
        private readonly INotificationService _notificationService;
        private readonly ILocalizationService _localizationService;
        private readonly IInvoiceFileService _invoiceFileService;

        public InvoiceOrderController(
            IInvoiceService invoiceService,
            INotificationService notificationService,
            ILocalizationService localizationService,
            IInvoiceFileService invoiceFileService)
        {
            _invoiceService = invoiceService;
            _notificationService = notificationService;
            _localizationService = localizationService;
            _invoiceFileService = invoiceFileService;
        }

        // POST /Admin/InvoiceOrder/CreateForOrder
        [HttpPost]
        [CheckPermission(StandardPermission.Orders.ORDERS_VIEW)]
        public async Task<IActionResult> CreateForOrder(int orderId)
        {
            // Looking up the existing invoice first stops a repeated click from creating a second
            // invoice for the same order.
            var existingInvoice = await _invoiceService.GetByOrderIdAsync(orderId);
            if(existingInvoice==null)
            {
                await _invoiceService.CreateForOrderIdAsync(orderId, null, null);
                _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Admin.Plugins.Saved"));
            }
            else
            {
                _notificationService.WarningNotification(await _localizationService.GetResourceAsync("Plugins.Widget.Invoice.Admin.Notifications.AlreadyExists"));
            }
            
            // Both outcomes return to the order edit page in the Admin area, where the
            // notification queued above is displayed.
            return RedirectToAction("Edit", "Order", new { id = orderId, area = "Admin" });
        }

        // GET /Admin/InvoiceOrder/DownloadByOrder
        [HttpGet]
        [CheckPermission(StandardPermission.Orders.ORDERS_VIEW)]
        public async Task<IActionResult> DownloadByOrder(int orderId)
        {
            // The file service's regenerateIfMissing parameter defaults to true, so this call may
            // create the PDF and store it, not just read it.
            var result = await _invoiceFileService.GetInvoicePdfForOrderAsync(orderId);

            if (result==null || !result.HasFile)
            {
                _notificationService.ErrorNotification(await _localizationService.GetResourceAsync("Plugins.Widget.Invoice.Admin.Notifications.Missing"));
                return RedirectToAction("Edit", "Order", new { id = orderId, area = "Admin" });
            }

            // A result only reaches this line when HasFile is true; its bytes are sent as an
            // application/pdf download under the result's file name.
            return File(result.FileBytes, "application/pdf", result.FileName);
        }
    }
}
