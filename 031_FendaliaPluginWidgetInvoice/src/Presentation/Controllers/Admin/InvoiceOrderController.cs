/*
 * Provides the admin order page actions. One creates an invoice for an order unless one already
 * exists, and the other streams the order's invoice PDF. Both require the order view permission.
 * Once permission is granted, every path except a successful download redirects back to the admin
 * order edit page with a success, warning or error notification.
 */
using Fendalia.Plugin.Widget.Invoice.Services.Interfaces;
using Microsoft.AspNetCore.Mvc;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.Security;
using Nop.Web.Framework.Mvc.Filters;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;

namespace Fendalia.Plugin.Widget.Invoice.Presentation.Controllers.Admin
{
    [Area(AreaNames.ADMIN)]
    [AuthorizeAdmin]
    [AutoValidateAntiforgeryToken]
    public class InvoiceOrderController : BasePluginController
    {
        private readonly IInvoiceService _invoiceService;
        private readonly INotificationService _notificationService;
        private readonly ILocalizationService _localizationService;
        private readonly IInvoiceFileService _invoiceFileService;
        private readonly IPermissionService _permissionService;

        public InvoiceOrderController(
            IInvoiceService invoiceService,
            INotificationService notificationService,
            ILocalizationService localizationService,
            IInvoiceFileService invoiceFileService,
            IPermissionService permissionService)
        {
            _invoiceService = invoiceService;
            _notificationService = notificationService;
            _localizationService = localizationService;
            _invoiceFileService = invoiceFileService;
            _permissionService = permissionService;
        }

        [HttpPost]
        public async Task<IActionResult> CreateForOrder(int orderId)
        {
            if (!await _permissionService.AuthorizeAsync(StandardPermission.Orders.ORDERS_VIEW))
                return AccessDeniedView();

            // Looking the invoice up first means a repeated click ends in the AlreadyExists
            // warning instead of another create call.
            var existing = await _invoiceService.GetByOrderIdAsync(orderId);
            if (existing is null)
            {
                // Leaves the issuer arguments at the service defaults, unlike
                // OrderCompletedConsumer, which passes a null id and "System (auto)".
                await _invoiceService.CreateForOrderIdAsync(orderId);
                _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Admin.Plugins.Saved"));
            }
            else
            {
                _notificationService.WarningNotification(await _localizationService.GetResourceAsync("Plugins.Widget.Invoice.Admin.Notifications.AlreadyExists"));
            }

            return RedirectToAction("Edit", "Order", new { area = "Admin", id = orderId });
        }

        /// <summary>
        /// Unlike the public download, this does not check who owns the order; anyone allowed to
        /// view orders may fetch any order's invoice.
        /// </summary>
        [HttpGet]
        public async Task<IActionResult> DownloadByOrder(int orderId)
        {
            if (!await _permissionService.AuthorizeAsync(StandardPermission.Orders.ORDERS_VIEW))
                return AccessDeniedView();

            // Leaves regenerateIfMissing at its default of true. A null result, or one with null
            // or empty bytes, fails the HasFile pattern and leads to the Missing notification.
            var result = await _invoiceFileService.GetInvoicePdfForOrderAsync(orderId);
            if (result is not { HasFile: true })
            {
                _notificationService.ErrorNotification(await _localizationService.GetResourceAsync("Plugins.Widget.Invoice.Admin.Notifications.Missing"));
                return RedirectToAction("Edit", "Order", new { area = "Admin", id = orderId });
            }

            // Sent as application/pdf with the file name from the service, which makes ASP.NET
            // Core mark the response as an attachment download.
            return File(result.FileBytes, "application/pdf", result.FileName);
        }
    }
}
