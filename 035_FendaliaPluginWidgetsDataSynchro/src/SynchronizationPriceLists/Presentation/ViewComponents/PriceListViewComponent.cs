/*
 * Adds a widget to the admin customer detail page. When the zone passes a customer edit model, it
 * builds a model holding only that customer's id and renders a fixed view from the plugin folder.
 * With any other data it renders nothing.
 */
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationPriceLists.Core.Domain;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationPriceLists.Presentation.Models;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Data;
using Nop.Web.Areas.Admin.Models.Customers;
using Nop.Web.Framework.Components;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationPriceLists.Presentation.ViewComponents
{
    [ViewComponent(Name = "PriceListViewComponent")]
    public class PriceListViewComponent : NopViewComponent
    {
        private readonly IWorkContext _workContext;
        private readonly IRepository<PriceListCustomerMapping> _priceListCustomerMapping;
        private readonly IRepository<PriceList> _priceLists;

        public PriceListViewComponent(IWorkContext workContext,
            IRepository<PriceListCustomerMapping> priceListCustomerMapping,
            IRepository<PriceList> priceLists)
        {
            _workContext = workContext;
            _priceListCustomerMapping = priceListCustomerMapping;
            _priceLists = priceLists;
        }

        public async Task<IViewComponentResult> InvokeAsync(string widgetZone, object additionalData)
        {
            // A null additionalData also fails this type test, so zones that supply no customer
            // model get empty content instead of an error.
            if (additionalData is not CustomerModel) return Content(string.Empty);

            var customer = additionalData as CustomerModel;

            if (customer == null) return Content(string.Empty);

            var model = new PriceListAndPriceLevelCustomerModel();
            // Only the id is copied, so the view receives no price list data through this model.
            model.CustomerId = customer.Id;
            return View("~/Plugins/Fendalia.Plugin.Widgets.DataSynchronization/SynchronizationPriceLists/Presentation/Views/CustomerDetailViewComponentExtension.cshtml", model);
        }
    }
}
