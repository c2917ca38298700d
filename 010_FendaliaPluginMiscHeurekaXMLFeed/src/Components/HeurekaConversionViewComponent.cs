/*
 * Looks up an order of the current customer in the current store for the conversion widget. It
 * resolves the customer and the store from the request contexts, then searches orders filtered by
 * both ids.
 */
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Services.Orders;
using Nop.Web.Framework.Components;

namespace Fendalia.Plugin.Misc.HeurekaXMLFeed.Components;

/// <summary>
/// Represents the view component for Herurek conversion setting.
/// </summary>
public class HeurekaConversionViewComponent : NopViewComponent
{
    private readonly IWorkContext _workContext;
    private readonly IStoreContext _storeContext;
    private readonly IOrderService _orderService;

    public HeurekaConversionViewComponent(
        IWorkContext workContext,
        IStoreContext storeContext,
        IOrderService orderService)
    {
        _workContext = workContext;
        _storeContext = storeContext;
        _orderService = orderService;
    }

    public async Task<IViewComponentResult> InvokeAsync(string widgetZone, object additionalData)
    {
        var customer = await _workContext.GetCurrentCustomerAsync();
        var store = await _storeContext.GetCurrentStoreAsync();
        // pageSize 1 fetches at most one order, the first in the search's own sort order;
        // FirstOrDefault yields null when the customer has no order in this store.
        var order = (await _orderService.SearchOrdersAsync(
            storeId: store.Id,
            customerId: customer.Id,
            pageSize: 1)).FirstOrDefault();

        return null;
    }
}
