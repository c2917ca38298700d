/*
 * Exposes HTTP endpoints under api/SynchroCustomerJob for pushing customer data into the customer
 * synchronization. Both actions run BasicAuthFilter, resolved from dependency injection, before
 * executing. SyncCustomers validates the envelope, hands it to
 * CustomerContainerHelper.ProcessCustomers and replies immediately.
 */
using Fendalia.Plugin.Widgets.DataSynchronization.Shared.Api.Filters;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCustomers.Api.DTOs;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCustomers.Services.Helpers;
using Microsoft.AspNetCore.Mvc;
using Nop.Services.Logging;
using Nop.Web.Framework.Controllers;
using System.Linq;
using System.Threading.Tasks;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCustomers.Api.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class SynchroCustomerJobController : BasePluginController
    {
        private readonly CustomerContainerHelper _containerHelper;
        private readonly ILogger _nopLogger;

        public SynchroCustomerJobController(CustomerContainerHelper containerHelper, ILogger nopLogger)
        {
            _containerHelper = containerHelper;
            _nopLogger = nopLogger;
        }

        /// <summary>
        /// Lets a caller check credentials and reachability; it does no synchronization work.
        /// </summary>
        [HttpGet("testConnection")]
        [ServiceFilter(typeof(BasicAuthFilter))]
        public IActionResult Test()
        {
            return Ok(new { message = "SynchroCustomerJobPlugin is listening" });
        }

        [HttpPost("syncCustomers2")]
        [ServiceFilter(typeof(BasicAuthFilter))]
        public async Task<IActionResult> SyncCustomers([FromBody] EnvelopeCustomerDTO customers)
        {
            // A null body, or an envelope whose Customers list is empty, is rejected even if
            // ShippingAddresses, OZs or OZMapping carry data.
            if (customers == null || customers.Customers.Count == 0)
            {
                return BadRequest(new { success = false, message = "Customer list cannot be empty." });
            }

            if (!ModelState.IsValid)
            {
                // Return detailed validation errors
                return BadRequest(new
                {
                    success = false,
                    message = "Invalid data format",
                    errors = ModelState.Values.SelectMany(v => v.Errors).Select(e => e.ErrorMessage)
                });
            }

            // The reply only confirms receipt; nothing returned by ProcessCustomers reaches the
            // response.
            _containerHelper.ProcessCustomers(customers);

            return Ok(new { success = true, message = "Customers recieved." });
        }
    }
}
