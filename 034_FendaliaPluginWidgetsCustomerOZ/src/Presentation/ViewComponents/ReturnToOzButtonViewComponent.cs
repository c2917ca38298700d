using Fendalia.Plugin.Widgets.CustomerOZ.Infrastructure;
using Fendalia.Plugin.Widgets.CustomerOZ.Infrastructure.Settings;
using Fendalia.Plugin.Widgets.CustomerOZ.Presentation.Models;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Services.Configuration;

namespace Fendalia.Plugin.Widgets.CustomerOZ.Presentation.ViewComponents;

/// <summary>
/// View component rendered when impersonation is active.
/// Displays a "Return to OZ" button.
/// </summary>
public class ReturnToOzButtonViewComponent : ViewComponent
{
    private readonly IHttpContextAccessor _httpContextAccessor;
    private readonly ISettingService _settingService;
    private readonly IWorkContext _workContext;

    public ReturnToOzButtonViewComponent(
        IHttpContextAccessor httpContextAccessor,
        ISettingService settingService,
        IWorkContext workContext)
    {
        _httpContextAccessor = httpContextAccessor;
        _settingService = settingService;
        _workContext = workContext;
    }

    /// <summary>
    /// Invokes the view component.
    /// Returns empty content if no OZ customer id is stored in the session or the current customer is null.
    /// </summary>
    public async Task<IViewComponentResult> InvokeAsync()
    {
        try
        {
            // Any failure here or below renders nothing rather than breaking the page that hosts
            // the widget.
            var settings = await _settingService.LoadSettingAsync<CustomerOzSettings>();
            var sessionKey = settings?.OzCustomerIdKey;

            // Without a configured key there is no way to read the session, so the button is
            // hidden.
            if (string.IsNullOrEmpty(sessionKey))
                return Content("");

            // The button shows only while this session entry holds a non-empty value. HttpContext
            // or Session being absent is treated the same as an empty value.
            var ozCustomerId = _httpContextAccessor.HttpContext?.Session?.GetString(sessionKey);

            if (string.IsNullOrEmpty(ozCustomerId))
                return Content("");

            var currentCustomer = await _workContext.GetCurrentCustomerAsync();

            if (currentCustomer == null)
                return Content("");

            // Only the company of the customer currently acted as is passed to the view. Id and
            // Email stay unset.
            var model = new CustomerOzModel()
            {
                CompanyName = currentCustomer.Company
            };

            return View($"~{CustomerOZDefaults.PluginPath}Views/Public/ReturnToOzButton.cshtml", model);
        }
        catch
        {
            return Content("");
        }
    }
}
