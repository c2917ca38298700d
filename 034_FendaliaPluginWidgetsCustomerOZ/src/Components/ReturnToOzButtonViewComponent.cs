/*
 * Shows a return button in the header, filled with the signed-in customer's company name. It
 * appears only while the session holds a value under the key named by
 * CustomerOzSettings.OzCustomerIdKey. CustomerOZController.SwitchCustomer writes that value on a
 * first switch and SwitchBack removes it, so the button shows only during a switched session. A
 * missing setting, session value or customer, or any exception, yields empty content instead of an
 * error.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Services.Configuration;
using Fendalia.Plugin.Widgets.CustomerOZ.Models;

namespace Fendalia.Plugin.Widgets.CustomerOZ.Components
{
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

        public async Task<IViewComponentResult> InvokeAsync()
        {
            try
            {
                var ozErpIdKey = (await _settingService.LoadSettingAsync<CustomerOzSettings>())?.OzCustomerIdKey;

                if (string.IsNullOrEmpty(ozErpIdKey))
                    return Content("");

                // Null-conditional access turns a missing HttpContext or session into an empty
                // result rather than an exception.
                var originalCustomerId = _httpContextAccessor.HttpContext?.Session?.GetString(ozErpIdKey);

                if (string.IsNullOrEmpty(originalCustomerId))
                    return Content("");

                var currentCustomer = await _workContext.GetCurrentCustomerAsync();

                if (currentCustomer == null)
                    return Content("");

                // The company is the one of the account now signed in, which is the switched-to
                // customer and not the original one.
                var model = new CustomerOzModel
                {
                    CompanyName = currentCustomer.Company
                };

                return View("~" + CustomerOZDefaults.PluginPath + "Views/ReturnToOzButton.cshtml", model);
            }
            catch
            {
                // Catching every exception keeps a settings or session failure from breaking the
                // page header.
                return Content("");
            }
        }
    }
}
