/*
 * Renders the price list block on the admin customer details page. It accepts only a CustomerModel
 * passed as additional data, copies the customer's Id into a new view model and returns the
 * extension view from the plugin's price list view folder.
 */
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationPriceLists.Domain;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationPriceLists.Models;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Data;
using Nop.Web.Areas.Admin.Models.Customers;
using Nop.Web.Framework.Components;
using Nop.Web.Framework.Infrastructure;
using System.Threading.Tasks;


namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationPriceLists.ViewComponents
{
    public class PriceListViewComponent : NopViewComponent
    {
        #region Fields
        private readonly IWorkContext _workContext;
        private readonly IRepository<PriceListCustomerMapping> _priceListCustomerMapping;
        private readonly IRepository<PriceList> _priceLists;
        #endregion

        #region Ctor

        public PriceListViewComponent(IWorkContext workContext,
            IRepository<PriceListCustomerMapping> priceListCustomerMapping,
            IRepository<PriceList> priceLists)
        {
            _workContext = workContext;
            _priceListCustomerMapping = priceListCustomerMapping;
            _priceLists = priceLists;
        }

        #endregion

        #region Methods

        public async Task<IViewComponentResult> InvokeAsync(string widgetZone, object additionalData)
        {
            // Null or any other kind of additional data produces empty content instead of the
            // view.
            if (!(additionalData is CustomerModel))
                return Content(string.Empty);

            var model = additionalData as CustomerModel;
            if (model is null)
                return Content(string.Empty);


            var result = new PriceListAndPriceLevelCustomerModel();
            // Only the customer Id is filled in, so the view gets nothing else from this
            // component.
            result.CustomerId = model.Id;

            // A full path is needed because the view lives in the plugin folder, not in a default
            // component view location.
            return View(DataSynchronizationDefaults.PriceListViewPath + "CustomerDetailViewComponentExtension.cshtml", result);
        }

        #endregion
    }
}
