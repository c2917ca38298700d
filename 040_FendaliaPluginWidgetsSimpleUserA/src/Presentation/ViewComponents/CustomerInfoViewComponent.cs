/*
 * Reads the current customer from the work context, copies the user name, email and a joined full
 * name into a CustomerInfoModel, and renders the plugin's CustomerInfo view with it. Nothing is
 * cached, so each call reflects the customer of the current request.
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

/// <summary>
/// Renders the account panel for the current customer at the top of the customer info page.
/// </summary>
public class CustomerInfoViewComponent : NopViewComponent
{
    private readonly IWorkContext _workContext;
    private readonly IOrderService _orderService;

    public CustomerInfoViewComponent(IWorkContext workContext, IOrderService orderService)
    {
        _workContext = workContext;
        _orderService = orderService;
    }

    public async Task<IViewComponentResult> InvokeAsync(string widgetZone, object additionalData)
    {
        var model = new CustomerInfoModel();
        var customer = await _workContext.GetCurrentCustomerAsync();

        var firstName = customer.FirstName;
        var lastName = customer.LastName;
        // No trimming is done, so first name "Ada" with an empty last name gives "Ada " with a
        // trailing space, and two empty names give a single space.
        var fullName = $"{firstName} {lastName}";
        var userName = customer.Username;
        var email = customer.Email;

        model.Email = email;
        model.UserName = userName;
        model.FullName = fullName;

        // "~" plus PluginPath makes an app-root path,
        // "~/Plugins/Fendalia.Plugin.Widgets.SimpleUserAccount/Presentation/Views/CustomerInfo.cshtml".
        return View("~" + OrderHistoryDefaults.PluginPath + "Presentation/Views/CustomerInfo.cshtml", model);
    }
}
