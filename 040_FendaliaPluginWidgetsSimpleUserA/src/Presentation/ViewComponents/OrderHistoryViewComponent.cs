/*
 * Lists the current customer's orders. It looks up the customer from the work context, fetches
 * that customer's orders through the order service, and maps each order into an OrderHistoryModel
 * row in the order the service returns them. It then renders the plugin's OrderHistoryList view
 * with the rows.
 */
using System.Threading.Tasks;
using Fendalia.Plugin.Widgets.SimpleUserAccount.Presentation.Models;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Core.Domain.Orders;
using Nop.Services.Orders;
using Nop.Web.Framework.Components;
using Fendalia.Plugin.Widgets.SimpleUserAccount.Infrastructure;
using Microsoft.AspNetCore.Mvc.ViewComponents;

namespace Fendalia.Plugin.Widgets.SimpleUserAccount.Presentation.ViewComponents;

public class OrderHistoryViewComponent : NopViewComponent
{
    private readonly IWorkContext _workContext;
    private readonly IOrderService _orderService;

    public OrderHistoryViewComponent(IWorkContext workContext, IOrderService orderService)
    {
        _workContext = workContext;
        _orderService = orderService;
    }

    public async Task<IViewComponentResult> InvokeAsync(string widgetZone, object additionalData)
    {
        var orderHistoryList = new OrderHistoryListModel();
        var customer = await _workContext.GetCurrentCustomerAsync();
        // Only customerId is passed, so every other search filter keeps the service's default
        // value.
        var orders = await _orderService.SearchOrdersAsync(customerId: customer.Id);

        foreach (var order in orders)
        {
            var orderHistory = new OrderHistoryModel();
            var orderId = order.Id;
            // The time is copied as stored in UTC; no conversion to the customer's time zone
            // happens here.
            var createdDate = order.CreatedOnUtc;
            orderHistory.Id = orderId;
            orderHistory.CreatedDate = createdDate;
            // The link is a site-relative path built from the id, e.g. order 42 gives
            // "/orderdetails/42".
            orderHistory.Url = $"/orderdetails/{orderId}";
            orderHistoryList.orderHistoryModels.Add(orderHistory);
        }

        return View("~" + OrderHistoryDefaults.PluginPath + "Presentation/Views/OrderHistoryList.cshtml",
            orderHistoryList);
    }
}
