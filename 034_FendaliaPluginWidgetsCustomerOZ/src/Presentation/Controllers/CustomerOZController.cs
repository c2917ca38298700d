/*
 * Lets a sales representative list their assigned customers, sign in as one of them and return to
 * their own account. Index shows the customers mapped to the signed-in representative, sorted by
 * company. SwitchCustomer validates the target, stores the representative's id in the session
 * under the configured key on the first switch, then signs the target in. SwitchBack reads that
 * id, checks it still fits the signed-in customer, signs the representative in again and clears
 * the key.
 */
using Fendalia.Plugin.Widgets.CustomerOZ.Core.Domain;
using Fendalia.Plugin.Widgets.CustomerOZ.Infrastructure;
using Fendalia.Plugin.Widgets.CustomerOZ.Infrastructure.Settings;
using Fendalia.Plugin.Widgets.CustomerOZ.Presentation.Models;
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
using System.Security.Claims;
using IAuthenticationService = Nop.Services.Authentication.IAuthenticationService;

namespace Fendalia.Plugin.Widgets.CustomerOZ.Presentation.Controllers
{
    public class CustomerOZController : BasePluginController
    {
        #region Fields

        private readonly IWorkContext _workContext;
        private readonly IAuthenticationService _authenticationService;
        private readonly IRepository<Customer> _customerRepository;
        private readonly IRepository<SalesRepresentative> _salesRepresentativeExtenderRepository;
        private readonly IRepository<SalesRepresentativeCustomerMapping> _customerOzMappingRepository;
        private readonly ISettingService _settingService;
        private readonly ICustomerService _customerService;
        /// <summary>
        /// Cached for the life of this controller instance; null until GetSettingsAsync loads it.
        /// </summary>
        private CustomerOzSettings _customerOzSettings = null;
        private readonly ILocalizationService _localizationService;

        #endregion
        #region Ctor

        public CustomerOZController(
            IWorkContext workContext,
            IAuthenticationService authenticationService,
            IRepository<Customer> customerRepository,
            IRepository<SalesRepresentativeCustomerMapping> customerOzMappingRepository,
            IRepository<SalesRepresentative> customerExtenderRepository,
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
            _salesRepresentativeExtenderRepository = customerExtenderRepository;
        }
        #endregion

        #region Practical methods

        /// <summary>
        /// Returns the session key name, loading settings on the first call only. An exception
        /// during loading, or a loaded object without a key, yields null, which both callers report
        /// as OzErpIdKeyNotFound; a failed load leaves the cache empty so the next call retries.
        /// </summary>
        async Task<string> GetSettingsAsync()
        {
            if(_customerOzSettings != null)
            {
                 return _customerOzSettings.OzCustomerIdKey;
            }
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

        #endregion

        #region Public

        // Action to display the dropdown list of customers associated with the current customer.
        public async Task<IActionResult> Index()
        {
            var currentCustomer = await _workContext.GetCurrentCustomerAsync();
            bool isMainOzCustomer = _salesRepresentativeExtenderRepository.Table.Any(m => m.CustomerId == currentCustomer.Id);
            // Only the owner side, CustomerId, counts; appearing as a TargetCustomerId does not.
            bool isSubOzCustomer = _customerOzMappingRepository.Table.Any(m => m.CustomerId == currentCustomer.Id);

            // Both must hold, so a representative with no assigned customers is also sent to
            // AccessDenied. While switched, these checks use the switched-to customer, so the list
            // shown is that customer's own mappings, not the stored representative's.
            if (!isMainOzCustomer || !isSubOzCustomer)
            {
                return RedirectToAction("AccessDenied", "Common");
            }

            // Fetch the customer IDs associated with the current customer.
            var assignedCustomers = _customerOzMappingRepository.Table
                .Where(m => m.CustomerId == currentCustomer.Id)
                .Select(m => m.TargetCustomerId)
                .ToList();

            // Fetch the actual customer objects for the IDs.
            var customerList = _customerRepository.Table
                .Where(c => assignedCustomers.Contains(c.Id))
                .Select(c => new CustomerOzModel
                {
                    Id = c.Id,
                    Email = c.Email,
                    CompanyName = c.Company,
                })
                .OrderBy(c => c.CompanyName)
                .ToList();

            // Return a specific View instead of PartialView.
            return View("~" + CustomerOZDefaults.PluginPath + "Views/Public/Index.cshtml", customerList);
        }

        /// <summary>
        /// Answers with JSON: success true after the switch, or success false and a localized
        /// message. Checks stop at the first failure, in this order: signed-in customer, target
        /// exists, target differs from current, username and email present, Registered role,
        /// session key configured, target assigned to the owner.
        /// </summary>
        [HttpPost]
        public async Task<IActionResult> SwitchCustomer([FromBody] SwitchCustomerRequest request)
        {
            var currentCustomer = await _workContext.GetCurrentCustomerAsync();
            if (currentCustomer is null)
            {
                var message = await _localizationService.GetResourceAsync("Plugins.Widgets.CustomerOZ.Error.CurrentCustomerNotFound");
                return Json(new { success = false, message });
            }

            var newCustomer = await _customerRepository.GetByIdAsync(request.CustomerId);
            if (newCustomer is null)
            {
                var message = await _localizationService.GetResourceAsync("Plugins.Widgets.CustomerOZ.Error.SelectedCustomerNotFound");
                return Json(new
                {
                    success = false,
                    message
                });
            }

            if (currentCustomer.Id == newCustomer.Id)
            {
                var message = await _localizationService.GetResourceAsync("Plugins.Widgets.CustomerOZ.Error.AlreadySignedIn");
                return Json(new
                {
                    success = false,
                    message
                });
            }

            if (string.IsNullOrEmpty(newCustomer.Username) || string.IsNullOrEmpty(newCustomer.Email))
            {
                var message = await _localizationService.GetResourceAsync("Plugins.Widgets.CustomerOZ.Error.InvalidCustomer");
                return Json(new
                {
                    success = false,
                    message
                });
            }

            var roles = await _customerService.GetCustomerRolesAsync(newCustomer);
            // Only the role system name is compared; a target without the Registered role is
            // refused.
            var isRegistered = roles.Any(r => r.SystemName == NopCustomerDefaults.RegisteredRoleName);

            if (!isRegistered)
            {
                var message = await _localizationService.GetResourceAsync("Plugins.Widgets.CustomerOZ.Error.MissingRegisteredRole");
                return Json(new
                {
                    success = false,
                    message
                });
            }

            var ozErpIdKey = await GetSettingsAsync();
            if (string.IsNullOrEmpty(ozErpIdKey))
            {
                var message = await _localizationService.GetResourceAsync("Plugins.Widgets.CustomerOZ.Error.OzErpIdKeyNotFound");
                return Json(new
                {
                    success = false,
                    message
                });
            }

            // While already switched, the session holds the representative's id, so assignment is
            // checked against the representative rather than the customer currently signed in.
            // Example: rep 10 is switched to customer 25 and asks for 31. The check uses owner 10,
            // not 25. The stored id counts only while the signed-in customer is that representative
            // or one of their customers; a key left by another account is removed.
            var ownerCustomerId = currentCustomer.Id;
            var ownerCustomerSessionIdString = HttpContext.Session.GetString(ozErpIdKey);
            if (ownerCustomerSessionIdString != null && int.TryParse(ownerCustomerSessionIdString, out var sessionOwnerId)
                && (sessionOwnerId == currentCustomer.Id || _customerOzMappingRepository.Table.Any(m => m.CustomerId == sessionOwnerId && m.TargetCustomerId == currentCustomer.Id)))
            {
                ownerCustomerId = sessionOwnerId;
            }
            else
            {
                // This branch also catches a value that does not parse as an integer;
                // ownerCustomerId then stays the signed-in customer, who must then be a
                // representative to pass the next check.
                HttpContext.Session.Remove(ozErpIdKey);
            }

            // Example: owner 10 with a SalesRepresentative row and mappings to 25 and 31 may
            // switch to 31; a request for 40 fails, and so does every request once 10's
            // representative row is gone.
            var isAssignedCustomer = _salesRepresentativeExtenderRepository.Table.Any(m => m.CustomerId == ownerCustomerId)
                && _customerOzMappingRepository.Table.Any(m => m.CustomerId == ownerCustomerId && m.TargetCustomerId == newCustomer.Id);
            if (!isAssignedCustomer)
            {
                // Reuses the unknown-customer message, so an unassigned id and a missing one look
                // the same to the caller.
                var message = await _localizationService.GetResourceAsync("Plugins.Widgets.CustomerOZ.Error.SelectedCustomerNotFound");
                return Json(new
                {
                    success = false,
                    message
                });
            }

            // Written only on the first switch. Example: rep 10 switches to 25 and 10 is stored;
            // from 25 to 31 the owner is the stored 10, nothing is written, and SwitchBack later
            // returns to 10 rather than 25.
            if (ownerCustomerId == currentCustomer.Id) {
                HttpContext.Session.SetString(ozErpIdKey, currentCustomer.Id.ToString());
            }

            // The old identity is dropped from the cookie scheme, the authentication service and
            // HttpContext.User before the target signs in; SwitchBack relies on the session value
            // written above still being readable afterward.
            await HttpContext.SignOutAsync(NopAuthenticationDefaults.AuthenticationScheme);
            await _authenticationService.SignOutAsync();
            HttpContext.User = new ClaimsPrincipal(new ClaimsIdentity());

            // A set RequireReLogin flag on the target is cleared and saved before sign-in, as
            // SwitchBack does for the representative.
            if (newCustomer.RequireReLogin)
            {
                newCustomer.RequireReLogin = false;
                await _customerService.UpdateCustomerAsync(newCustomer);
            }

            // The second argument requests a persistent sign-in.
            await _authenticationService.SignInAsync(newCustomer, true);

            return Json(new { success = true });
        }

        /// <summary>
        /// Restores the representative whose id was saved in session. Without a stored, parseable
        /// id of the signed-in customer's representative, or if that customer no longer exists, it
        /// goes home and leaves the current sign-in unchanged.
        /// </summary>
        [HttpGet]
        public async Task<IActionResult> SwitchBack()
        {
            // Unlike the other exits of this GET action, this one answers with JSON, not a
            // redirect.
            var ozErpIdKey = await GetSettingsAsync();
            if (string.IsNullOrEmpty(ozErpIdKey))
            {
                var message = await _localizationService.GetResourceAsync("Plugins.Widgets.CustomerOZ.Error.OzErpIdKeyNotFound");
                return Json(new
                {
                    success = false,
                    message
                });
            }
            string ownerCustomerSessionIdString = HttpContext.Session.GetString(ozErpIdKey);
            var currentCustomer = await _workContext.GetCurrentCustomerAsync();

            // A key left by another account (e.g. a representative who signed out) is removed.
            if (string.IsNullOrEmpty(ownerCustomerSessionIdString) || !int.TryParse(ownerCustomerSessionIdString, out int ownerId)
                || (ownerId != currentCustomer.Id && !_customerOzMappingRepository.Table.Any(m => m.CustomerId == ownerId && m.TargetCustomerId == currentCustomer.Id)))
            {
                // Example: rep 10 switched to 25, so the key holds 10. The key is kept if 25 is
                // signed in and the mapping 10 to 25 exists, or if 10 is signed in; if customer 40
                // is signed in, it is removed here.
                HttpContext.Session.Remove(ozErpIdKey);
                return RedirectToAction("Index", "Home");
            }

            var originalCustomer = await _customerRepository.GetByIdAsync(ownerId);
            if (originalCustomer is null)
            {
                // On this path the stored key is kept.
                return RedirectToAction("Index", "Home");
            }

            if (originalCustomer.RequireReLogin)
            {
                originalCustomer.RequireReLogin = false;
                await _customerService.UpdateCustomerAsync(originalCustomer);
            }

            // Only the service sign-out runs here before the representative signs in persistently.
            await _authenticationService.SignOutAsync();
            await _authenticationService.SignInAsync(originalCustomer, true);

            // Clearing the key means the representative's next SwitchCustomer stores a fresh owner
            // id.
            HttpContext.Session.Remove(ozErpIdKey);


            // The representative lands on their own customer list from Index.
            return RedirectToAction("Index", "CustomerOz");
        }
        #endregion
    }
}
