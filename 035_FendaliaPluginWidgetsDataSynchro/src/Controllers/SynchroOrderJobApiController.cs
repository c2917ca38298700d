/*
 * Exposes Basic-auth-protected endpoints through which an external system pulls new nopCommerce
 * orders and pushes back order updates. Unlike the customer and segment endpoints, both calls are
 * awaited inside the request, so the HTTP status reflects the outcome. The status is 200 with data
 * or success, 500 when the service fails or throws, and 400 for an empty or invalid update list.
 */
using Fendalia.Plugin.Widgets.DataSynchronization.Shared.Api.Filters;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationOrders.Api.DTOs;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationOrders.Services.Interfaces;
using Microsoft.AspNetCore.Mvc;
using Nop.Web.Framework.Controllers;

namespace Fendalia.Plugin.Widgets.DataSynchronization.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class SynchroOrderJobApiController : BasePluginController
    {

        private readonly ISynchroOrderJobService _synchroOrderJobService;
        public SynchroOrderJobApiController(ISynchroOrderJobService synchroOrderJobService)
        {
            _synchroOrderJobService = synchroOrderJobService;
        }

        /// <summary>
        /// This is a reachability check that answers 200 with a fixed message once authentication
        /// passes.
        /// </summary>
        [ServiceFilter(typeof(BasicAuthFilter))]
        [HttpGet("testConnection")]
        public IActionResult Test()
        {
            return Ok(new
            {
                message = "SynchroOrderJobPlugin is listening"
            });
        }

        [ServiceFilter(typeof(BasicAuthFilter))]
        [HttpGet("getNopOrders")]
        public async Task<IActionResult> GetNopOrders()
        {
            try
            {
                // GetNewOrdersAsync decides which orders count as new. The list is serialized as
                // returned, as JSON or XML depending on the Accept header.
                var orders = await _synchroOrderJobService.GetNewOrdersAsync();
                return Ok(orders);
            }
            catch (Exception e)
            {
                // Any exception becomes a 500 whose message carries the full exception text from
                // its ToString.
                return StatusCode(500, new
                {
                    success = false,
                    message = $"Error getting nopcommerce orders. Exception: {e}"
                });
            }
        }

        [ServiceFilter(typeof(BasicAuthFilter))]
        [HttpPost("syncOrders")]
        public async Task<IActionResult> SyncOrders([FromBody] List<OrderDTO> updatedOrders)
        {
            // A null or empty body is refused with 400 before the service is called.
            if (updatedOrders == null || updatedOrders.Count == 0)
            {
                return BadRequest(new
                {
                    success = false,
                    message = "order list cannot be empty."
                });
            }

            // This check runs after the empty check. Because automatic model-state 400 responses
            // are suppressed at startup, binding errors are gathered here.
            if (!ModelState.IsValid)
            {
                return BadRequest(new
                {
                    success = false,
                    message = "Invalid data format",
                    errors = ModelState.Values.SelectMany(v => v.Errors).Select(e => e.ErrorMessage)
                });
            }
            try
            {
                // A false result means the service finished without throwing but reported failure,
                // and that still maps to the 500 below.
                var started = await _synchroOrderJobService.UpdateOrderExtendersAsync(updatedOrders);

                if (started)
                {
                    return Ok(new
                    {
                        success = true,
                        message = "Order synchronization completed successfully."
                    });
                }

                return StatusCode(500, new
                {
                    success = false,
                    message = "An error occurred during synchronization."
                });
            }
            catch (Exception e)
            {
                return StatusCode(500, new
                {
                    success = false,
                    message = $"An error occurred during synchronization. Exception: {e}"
                });
            }
        }
    }
}
