/*
 * Lets a customer who appears as OzCustomerID in CustomerOzMapping rows sign in as any customer
 * mapped to them, and later return. Index lists the mapped customers. SwitchCustomer validates the
 * target, stores the original customer id in session under the key from CustomerOzSettings, and
 * replaces the signed-in identity. SwitchBack reads that session value, checks the mapping again,
 * signs the original customer back in and clears the key. The session entry is the only state
 * linking these calls, so SwitchBack has nothing to do until SwitchCustomer has stored it.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Core.Domain.Customers;
using Nop.Data;
using Nop.Services.Authentication;
using Nop.Services.Configuration;
using Nop.Services.Customers;
using Nop.Services.Localization;
using Nop.Web.Framework.Controllers;
using Fendalia.Plugin.Widgets.CustomerOZ.Models;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCustomers.Core.Domain;

namespace Fendalia.Plugin.Widgets.CustomerOZ.Controllers
{
    public class CustomerOZController : BasePluginController
    {
        private readonly IWorkContext _workContext;
        private readonly IAuthenticationService _authenticationService;
        private readonly IRepository<Customer> _customerRepository;
        private readonly IRepository<CustomerOzMapping> _customerOzMappingRepository;
        private readonly ISettingService _settingService;
        private readonly ICustomerService _customerService;
        /// <summary>
        /// Not readonly because GetSettingsAsync fills it lazily. It is then reused for the rest of
        /// this controller instance's lifetime.
        /// </summary>
        private CustomerOzSettings _customerOzSettings;
        private readonly ILocalizationService _localizationService;

        public CustomerOZController(
            IWorkContext workContext, 
            IAuthenticationService authenticationService, 
            IRepository<Customer> customerRepository, 
            IRepository<CustomerOzMapping> customerOzMappingRepository, 
            ICustomerService customerService,
            ISettingService settingsService,
            ILocalizationService localizationService)
        {
            _workContext = workContext;
            _authenticationService = authenticationService;
            _customerRepository = customerRepository;
            _customerOzMappingRepository = customerOzMappingRepository;
            _customerService = customerService;
            _settingService = settingsService;
            _localizationService = localizationService;
        }

        /// <summary>
        /// Returns the session key name and loads the settings at most once after a successful
        /// load. If loading throws, it returns null and leaves the cache empty, so the next call
        /// tries again. Callers treat null or empty as a configuration error.
        /// </summary>
        private async Task<string> GetSettingsAsync()
        {
            if (_customerOzSettings != null)
                return _customerOzSettings.OzCustomerIdKey;

            try
            {
                _customerOzSettings = await _settingService.LoadSettingAsync<CustomerOzSettings>();
                return _customerOzSettings?.OzCustomerIdKey;
            }
            catch
            {
                return null;
            }
        }

        public async Task<IActionResult> Index()
        {
            var currentCustomer = await _workContext.GetCurrentCustomerAsync();
            // Only customers who are the OzCustomerID of at least one mapping may open the list.
            // Everyone else is sent to AccessDenied.
            if (!_customerOzMappingRepository.Table.Any(m => m.OzCustomerID == currentCustomer.Id))
            {
                return RedirectToAction("AccessDenied", "Common");
            }

            // The mapped ids are materialized first so the next query can filter customers by
            // membership in this list.
            List<int> assignedCustomers = _customerOzMappingRepository.Table
                .Where(m => m.OzCustomerID == currentCustomer.Id)
                .Select(m => m.CustomerID)
                .ToList();

            // Results are sorted by company name. A mapped id with no matching customer row simply
            // does not appear.
            List<CustomerOzModel> customers = _customerRepository.Table
                .Where(c => assignedCustomers.Contains(c.Id))
                .Select(c => new CustomerOzModel
                {
                    Id = c.Id,
                    Email = c.Email,
                    CompanyName = c.Company
                })
                .OrderBy(c => c.CompanyName)
                .ToList();

            return View("~" + CustomerOZDefaults.PluginPath + "Views/Index.cshtml", customers);
        }

        /// <summary>
        /// Reads a JSON body such as {"customerId": 42}. Every return path answers with JSON
        /// carrying success, plus a localized message on failure.
        /// </summary>
        [HttpPost]
        public async Task<IActionResult> SwitchCustomer([FromBody] SwitchCustomerRequest request)
        {
            var currentCustomer = await _workContext.GetCurrentCustomerAsync();

            if (currentCustomer == null)
            {
                string currentCustomerNotFoundMessage = await _localizationService.GetResourceAsync("Plugins.Widgets.CustomerOZ.Error.CurrentCustomerNotFound");
                return Json(new { success = false, message = currentCustomerNotFoundMessage });
            }

            var newCustomer = await _customerRepository.GetByIdAsync(request.CustomerId);
            if (newCustomer == null)
            {
                string selectedCustomerNoteFoundMessage = await _localizationService.GetResourceAsync("Plugins.Widgets.CustomerOZ.Error.SelectedCustomerNotFound");
                return Json(new { success = false, message = selectedCustomerNoteFoundMessage });
            }

            if (currentCustomer.Id == newCustomer.Id)
            {
                string alreadySignedInMessage = await _localizationService.GetResourceAsync("Plugins.Widgets.CustomerOZ.Error.AlreadySignedIn");
                return Json(new { success = false, message = alreadySignedInMessage });
            }

            // A target without a username or email is refused before its roles are looked up.
            if (string.IsNullOrEmpty(newCustomer.Username) || string.IsNullOrEmpty(newCustomer.Email))
            {
                string invalidCustomerMessage = await _localizationService.GetResourceAsync("Plugins.Widgets.CustomerOZ.Error.InvalidCustomer");
                return Json(new { success = false, message = invalidCustomerMessage });
            }

            var newCustomerRoles = await _customerService.GetCustomerRolesAsync(newCustomer);
            // Only a target in the Registered system role can be signed into.
            if (!newCustomerRoles.Any(r => r.SystemName == NopCustomerDefaults.RegisteredRoleName))
            {
                string missingRegisteredRoleMessage = await _localizationService.GetResourceAsync("Plugins.Widgets.CustomerOZ.Error.MissingRegisteredRole");
                return Json(new { success = false, message = missingRegisteredRoleMessage });
            }

            string ozErpIdKey = await GetSettingsAsync();
            if (string.IsNullOrEmpty(ozErpIdKey))
            {
                string ozErpIdKeyNotFoundMessage = await _localizationService.GetResourceAsync("Plugins.Widgets.CustomerOZ.Error.OzErpIdKeyNotFound");
                return Json(new { success = false, message = ozErpIdKeyNotFoundMessage });
            }

            // Works out whose mappings govern the switch. Example: account 10 has switched to 25,
            // the session holds "10" and mapping 10→25 exists, so ozCustomerId becomes 10. A
            // further switch to 30 is then allowed only if 10→30 is mapped. On a first switch the
            // session is empty and ozCustomerId stays the current id.
            int ozCustomerId = currentCustomer.Id;
            string sessionOzCustomerId = HttpContext.Session.GetString(ozErpIdKey);
            if (!string.IsNullOrEmpty(sessionOzCustomerId) && int.TryParse(sessionOzCustomerId, out var originalOzCustomerId)
                && _customerOzMappingRepository.Table.Any(m => m.OzCustomerID == originalOzCustomerId && m.CustomerID == currentCustomer.Id))
                ozCustomerId = originalOzCustomerId;

            // The target must be mapped to the resolved OZ customer. Otherwise the same message as
            // for a missing customer is returned.
            if (!_customerOzMappingRepository.Table.Any(m => m.OzCustomerID == ozCustomerId && m.CustomerID == newCustomer.Id))
            {
                string notAssignedCustomerMessage = await _localizationService.GetResourceAsync("Plugins.Widgets.CustomerOZ.Error.SelectedCustomerNotFound");
                return Json(new { success = false, message = notAssignedCustomerMessage });
            }

            // Only a first switch records the original id. On a chained switch the stored id is
            // left as is, so SwitchBack still returns to the first account.
            if (ozCustomerId == currentCustomer.Id)
            {
                HttpContext.Session.SetString(ozErpIdKey, currentCustomer.Id.ToString());
            }

            // Signs out through the cookie scheme and through nopCommerce's authentication
            // service. It then sets HttpContext.User to an anonymous principal for the rest of
            // this request before the new customer is signed in.
            await HttpContext.SignOutAsync(NopAuthenticationDefaults.AuthenticationScheme);
            await _authenticationService.SignOutAsync();

            HttpContext.User = new System.Security.Claims.ClaimsPrincipal(new System.Security.Claims.ClaimsIdentity());

            // The flag is cleared and saved before sign-in, so the target account starts the new
            // session with RequireReLogin off.
            if (newCustomer.RequireReLogin)
            {
                newCustomer.RequireReLogin = false;
                await _customerService.UpdateCustomerAsync(newCustomer);
            }

            // Passing true makes the new authentication persistent.
            await _authenticationService.SignInAsync(newCustomer, true);

            return Json(new { success = true });
        }

        /// <summary>
        /// Answers with JSON only when the key setting is missing. A missing session value, mapping
        /// or original customer redirects to the home page, and a successful return redirects to
        /// the customer list.
        /// </summary>
        [HttpGet]
        public async Task<IActionResult> SwitchBack()
        {
            string ozErpIdKey = await GetSettingsAsync();
            if (string.IsNullOrEmpty(ozErpIdKey))
            {
                string ozErpIdKeyNotFoundMessage = await _localizationService.GetResourceAsync("Plugins.Widgets.CustomerOZ.Error.OzErpIdKeyNotFound");
                return Json(new { success = false, message = ozErpIdKeyNotFoundMessage });
            }

            var originalCustomerId = HttpContext.Session.GetString(ozErpIdKey);

            if (string.IsNullOrEmpty(originalCustomerId) || !int.TryParse(originalCustomerId, out var origId))
                return RedirectToAction("Index", "Home");

            var switchedCustomer = await _workContext.GetCurrentCustomerAsync();
            // Signs back in only when the current customer is mapped to the stored original id.
            // Otherwise the session and sign-in are left unchanged.
            if (switchedCustomer == null || !_customerOzMappingRepository.Table.Any(m => m.OzCustomerID == origId && m.CustomerID == switchedCustomer.Id))
                return RedirectToAction("Index", "Home");

            var originalCustomer = await _customerRepository.GetByIdAsync(origId);

            if (originalCustomer == null)
                return RedirectToAction("Index", "Home");

            if (originalCustomer.RequireReLogin)
            {
                originalCustomer.RequireReLogin = false;
                await _customerService.UpdateCustomerAsync(originalCustomer);
            }

            await _authenticationService.SignOutAsync();
            await _authenticationService.SignInAsync(originalCustomer, true);

            // The key is removed only after a successful sign-in, so every earlier redirect keeps
            // the switched state and the return button in place.
            HttpContext.Session.Remove(ozErpIdKey);

            return RedirectToAction("Index", "CustomerOz");
        }
    }
}
