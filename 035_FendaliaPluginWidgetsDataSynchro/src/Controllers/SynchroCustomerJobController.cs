/*
 * Exposes a Basic-auth-protected endpoint that accepts a batch of customers and hands it to
 * ISynchroCustomerJobService on a background task. The caller gets 200 as soon as the envelope
 * passes the empty check and the model-state check. The outcome of the sync is only written to the
 * nopCommerce log and is never returned to the caller.
 */
using Fendalia.Plugin.Widgets.DataSynchronization.ApiCommunication.Filters;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCustomers.DTOs;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCustomers.Services;
using Fendalia.Nop.Utils.Logging;
using Microsoft.AspNetCore.Mvc;
using Nop.Services.Logging;
using Nop.Web.Framework.Controllers;

namespace Fendalia.Plugin.Widgets.DataSynchronization.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class SynchroCustomerJobController : BasePluginController
    {
        private readonly ISynchroCustomerJobService _synchroService;
        private readonly ILogger _nopLogger;

        public SynchroCustomerJobController(ISynchroCustomerJobService synchroService, ILogger nopLogger)
        {
            _synchroService = synchroService;
            _nopLogger = nopLogger;
        }
        /// <summary>
        /// This is a reachability check: once BasicAuthFilter accepts the credentials, it answers
        /// 200 with a fixed message.
        /// </summary>
        [ServiceFilter(typeof(BasicAuthFilter))]
        [HttpGet("testConnection")]
        public IActionResult Test()
        {
            return Ok(new
            {
                message = "SynchroCustomerJobPlugin is listening"
            });
        }

        [ServiceFilter(typeof(BasicAuthFilter))]
        [HttpPost("syncCustomers2")]
        public async Task<IActionResult> SyncCustomers([FromBody] EnvelopeCustomerDTO customers)
        {
            // A null body or an envelope with zero customers ends here with 400, so no background
            // work is started.
            if (customers == null || customers.Customers.Count == 0)
                return BadRequest(new
                {
                    success = false,
                    message = "Customer list cannot be empty."
                });

            // The plugin startup suppresses automatic 400 responses, so binding errors are
            // reported here as a list of messages.
            if (!ModelState.IsValid)
            {
                return BadRequest(new
                {
                    success = false,
                    message = "Invalid data format",
                    errors = ModelState.Values.SelectMany(v => v.Errors).Select(e => e.ErrorMessage)
                });
            }

            // Spouštění synchronizace na pozadí
            _ = Task.Run(async () =>
            {
                // The task is discarded with _, so the response below is sent without waiting. Any
                // exception from Execute lands in the catch and is logged instead of reaching the
                // client.
                try
                {
                    var result = await _synchroService.Execute(customers);
                    StaticLogger.ConfigureStaticLoggerForNetStandard("C:\\Weby\\nopdemo.example\\Log");
                    await _nopLogger.InformationAsync($"Background sync result: {result}");
                }
                catch (Exception ex)
                {
                    await _nopLogger.ErrorAsync($"Background sync failed: {ex.Message}; {ex.StackTrace}");
                }
            });

            // Success here only means the customers were accepted for processing, not that they
            // were synchronized.
            return Ok(new
            {
                success = true,
                message = "Customers recieved."
            });
        }
    }
}
