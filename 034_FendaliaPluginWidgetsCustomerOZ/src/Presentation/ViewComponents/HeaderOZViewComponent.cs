using Nop.Web.Framework.Components;
using Microsoft.AspNetCore.Mvc;
using Nop.Data;
using Fendalia.Plugin.Widgets.CustomerOZ.Infrastructure;
using Fendalia.Plugin.Widgets.CustomerOZ.Core.Domain;
using Nop.Core;

namespace Fendalia.Plugin.Widgets.CustomerOZ.Presentation.ViewComponents;

/// <summary>
/// View component that renders the header button for sales representatives
/// </summary>
public class HeaderOZViewComponent : NopViewComponent
{

    private readonly IWorkContext _workContext;
    private readonly IRepository<SalesRepresentative> _customerExtenderRepository;

    public HeaderOZViewComponent(IWorkContext workContext,
        IRepository<SalesRepresentative> customerExtenderRepository)
    {
        _workContext = workContext;
        _customerExtenderRepository = customerExtenderRepository;
    }

    /// <summary>
    /// Invokes the header button view component for sales representatives
    /// </summary>
    /// <param name="widgetZone">Widget zone name</param>
    /// <param name="additionalData">Additional data</param>
    /// <returns>View component result</returns>
    public async Task<IViewComponentResult> InvokeAsync(string widgetZone, object additionalData)
    {
        // Any customer with a SalesRepresentative row gets the button. Customers without one get
        // empty content, so the widget zone renders nothing.
        var currentCustomer = await _workContext.GetCurrentCustomerAsync();

        // Check if current customer is a sales representative
        var extender = await _customerExtenderRepository.Table
            .Where(ex => ex.CustomerId == currentCustomer.Id)
            .FirstOrDefaultAsync();

        // If customer is not a sales representative, return empty content
        if (extender == null)
            return Content(string.Empty);

         // The view is resolved from the plugin path because the plugin's views are not in the
         // default view locations.
         return View($"~{CustomerOZDefaults.PluginPath}Views/Public/HeaderOzButton.cshtml");
    }
}
