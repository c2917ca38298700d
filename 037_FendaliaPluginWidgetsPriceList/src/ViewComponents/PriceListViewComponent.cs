/*
 * Renders the plugin's block in the admin customer details zone. When the zone passes a
 * CustomerModel, it builds a PriceListAndPriceLevelCustomerModel carrying that customer's Id and
 * returns the extension view.
 */
using System.Threading.Tasks;
using Fendalia.Plugin.Widgets.PriceList.Domain;
using Fendalia.Plugin.Widgets.PriceList.Models;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Data;
using Nop.Web.Areas.Admin.Models.Customers;
using Nop.Web.Framework.Components;

namespace Fendalia.Plugin.Widgets.PriceList.ViewComponents;

public class PriceListViewComponent : NopViewComponent
{
    private readonly IWorkContext _workContext;
    private readonly IRepository<PriceListCustomerMapping> _priceListCustomerMapping;
    private readonly IRepository<Domain.PriceList> _priceLists;

    public PriceListViewComponent(IWorkContext workContext,
        IRepository<PriceListCustomerMapping> priceListCustomerMapping, IRepository<Domain.PriceList> priceLists)
    {
        _workContext = workContext;
        _priceListCustomerMapping = priceListCustomerMapping;
        _priceLists = priceLists;
    }

    public async Task<IViewComponentResult> InvokeAsync(string widgetZone, object additionalData)
    {
        var model = additionalData as CustomerModel;
        // Null or non-CustomerModel data renders empty content instead of throwing.
        if (model is not CustomerModel customerModel) return Content(string.Empty);

        var priceListModel = new PriceListAndPriceLevelCustomerModel();

        priceListModel.CustomerId = customerModel.Id;

        // A full app-relative path matching PriceListDefaults.PriceListViewPath plus the file
        // name, so the view is found without the component's default view search locations.
        return View("~/Plugins/Fendalia.Plugin.Widgets.PriceList/Views/CustomerDetailViewComponentExtension.cshtml",
            priceListModel);
    }
}
