/*
 * Renders the header button view only for a customer who has a CustomerExtender row whose
 * NOPCCustomerID equals their id. Every other customer gets empty content. The plugin places this
 * component in the HeaderLinksBefore zone.
 */
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Data;
using Nop.Services.Configuration;
using Nop.Web.Framework.Components;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCustomers.Core.Domain;

namespace Fendalia.Plugin.Widgets.CustomerOZ.Components
{
    public class HeaderOZViewComponent : NopViewComponent
    {
        private readonly IWorkContext _workContext;
        private readonly IRepository<CustomerExtender> _customerExtenderRepository;

        public HeaderOZViewComponent(
            IWorkContext workContext,
            IRepository<CustomerExtender> customerExtenderRepository)
        {
            _workContext = workContext;
            _customerExtenderRepository = customerExtenderRepository;
        }

        public async Task<IViewComponentResult> InvokeAsync(string widgetZone, object additionalData)
        {
            var currentCustomer = await _workContext.GetCurrentCustomerAsync();

            // Finds the first extender row for the current customer. If there is no row, the
            // button is hidden.
            if (await _customerExtenderRepository.Table.Where(ex => ex.NOPCCustomerID == currentCustomer.Id).FirstOrDefaultAsync() == null)
                return Content(string.Empty);

            return View("~" + CustomerOZDefaults.PluginPath + "Views/HeaderOzButton.cshtml");
        }
    }
}
