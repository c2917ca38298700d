/*
 * Serves the plugin's admin settings page. The GET action builds a ConfigurationModel through
 * IInvoiceConfigureService and renders the view from the plugin folder. The POST action saves the
 * submitted model, adds a success notification and then renders the page again by calling the GET
 * action. Both actions return the access denied view unless the current customer is an
 * administrator, in addition to the admin authorization attribute.
 */
using Fendalia.Plugin.Widget.Invoice.Infrastructure;
using Fendalia.Plugin.Widget.Invoice.Presentation.Models;
using Fendalia.Plugin.Widget.Invoice.Services.Interfaces;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Services.Customers;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;

namespace Fendalia.Plugin.Widget.Invoice.Presentation.Controllers.Admin
{
    [AuthorizeAdmin]
    [Area(AreaNames.ADMIN)]
    [AutoValidateAntiforgeryToken]
    public class InvoiceController : BasePluginController
    {
        private readonly ILocalizationService _localizationService;
        private readonly INotificationService _notificationService;
        private readonly ICustomerService _customerService;
        private readonly IWorkContext _workContext;
        private readonly IInvoiceConfigureService _configureService;

        public InvoiceController(
            ILocalizationService localizationService,
            INotificationService notificationService,
            ICustomerService customerService,
            IWorkContext workContext,
            IInvoiceConfigureService configureService)
        {
            _localizationService = localizationService;
            _notificationService = notificationService;
            _customerService = customerService;
            _workContext = workContext;
            _configureService = configureService;
        }

        public async Task<IActionResult> Configure()
        {
            var customer = await _workContext.GetCurrentCustomerAsync();
            if (!await _customerService.IsAdminAsync(customer)) return AccessDeniedView();

            var model = await _configureService.PrepareConfigurationModelAsync();
            // The view path is built from PluginPath, which depends on the assembly name, so
            // renaming the assembly changes where the view is expected.
            return View("~" + InvoiceDefaults.PluginPath + "/Presentation/Views/Admin/Configure.cshtml", model);
        }

        [HttpPost]
        public async Task<IActionResult> Configure(ConfigurationModel model)
        {
            var customer = await _workContext.GetCurrentCustomerAsync();
            if (!await _customerService.IsAdminAsync(customer)) return AccessDeniedView();

            await _configureService.SaveConfigurationAsync(model);
            _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Admin.Plugins.Saved"));
            // Reuses the GET action, so after saving the page shows freshly loaded values instead
            // of echoing the posted model.
            return await Configure();
        }
    }
}
