/*
 * Exposes order synchronization over HTTP under the route api/SynchroOrderJobApi. A caller first
 * pulls pending orders through getNopOrders, then posts per-order outcomes back through
 * syncOrders, which passes them to UpdateOrderExtendersAsync. Every action is guarded by
 * BasicAuthFilter, which ServiceFilter resolves from the dependency injection container, so the
 * filter must be registered there. Failures are reported as JSON objects carrying a succeeded flag
 * and a message.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Mvc;
using Nop.Web.Framework.Controllers;
using static Fendalia.Plugin.Misc.S5SynchroCore.Enums.SynchroCoreEnums;
using Fendalia.Plugin.Misc.S5SynchroOrder.DTOs;
using Fendalia.Plugin.Misc.S5SynchroOrder.Services;
using Fendalia.Plugin.Misc.S5SynchroCore.Filters;

namespace Fendalia.Plugin.Misc.S5SynchroOrder.Controllers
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
        /// A lightweight probe: a 200 with this message shows that routing works and that
        /// BasicAuthFilter let the request through.
        /// </summary>
        [HttpGet("testConnection")]
        [ServiceFilter(typeof(BasicAuthFilter))]
        public IActionResult Test()
        {
            return Ok(new { message = "SynchroOrderJobPlugin is listening" });
        }

        [HttpGet("getNopOrders")]
        [ServiceFilter(typeof(BasicAuthFilter))]
        public async Task<IActionResult> GetNopOrders()
        {
            try
            {
                // The service result is serialized as-is; any exception becomes a 500 whose
                // message embeds the full exception text.
                var newOrders = await _synchroOrderJobService.GetNewOrdersAsync();

                return Ok(newOrders);
            }
            catch (Exception e)
            {
                return StatusCode(500, new { succeeded = false, message = $"Error getting nopcommerce orders. Exception: {e}" });
            }
        }

        [HttpPost("syncOrders")]
        [ServiceFilter(typeof(BasicAuthFilter))]
        public async Task<IActionResult> SyncOrders([FromBody] List<OrderDTO> updatedOrders)
        {
            // A null or empty list is rejected with 400 before validation or the service is
            // reached, so the service never receives an empty batch.
            if (updatedOrders == null || updatedOrders.Count() == 0)
            {
                return BadRequest(new { succeeded = false, message = "order list cannot be empty." });
            }

            if (!ModelState.IsValid)
            {
                return BadRequest(new
                {
                    succeeded = false,
                    message = "Invalid data format",
                    errors = ModelState.Values.SelectMany(v => v.Errors)
                        .Select(e => e.ErrorMessage)
                });
            }

            try
            {
                // A false result and a thrown exception both produce 500, so callers can tell them
                // apart only by the message text.
                var result = await _synchroOrderJobService.UpdateOrderExtendersAsync(updatedOrders);
                return result ? Ok(new
                {
                    succeeded = true,
                    message = "Order synchronization completed successfully."
                }) :
                StatusCode(500, new { succeeded = false, message = "An error occurred during synchronization." });
            }
            catch (Exception e)
            {
                return StatusCode(500, new
                {
                    succeeded = false,
                    message = $"An error occurred during synchronization. Exception: {e}"
                });
            }
        }
    }
}
