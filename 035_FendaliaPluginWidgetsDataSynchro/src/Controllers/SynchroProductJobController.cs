/*
 * Receives product data and product files over HTTP and hands them to ISynchroProductJobService in
 * the background. Each action requires BasicAuthFilter through ServiceFilter. The two sync actions
 * first reject a missing payload with 400 and an error log entry. They then queue the work with
 * Task.Run and return 200 at once, so results and exceptions reach only the log.
 */
using Fendalia.Nop.Utils.Logging;
using Fendalia.Plugin.Widgets.DataSynchronization.ApiCommunication;
using Fendalia.Plugin.Widgets.DataSynchronization.ApiCommunication.Filters;
using Fendalia.Plugin.Widgets.DataSynchronization.ApiCommunication.Services;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationProducts.DTOs;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationProducts.Mappers;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationProducts.Services;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationProducts.Utils;
using Microsoft.AspNetCore.Mvc;
using Nop.Services.Logging;
using Nop.Web.Framework.Controllers;
using System;
using System.Threading.Tasks;

namespace Fendalia.Plugin.Widgets.DataSynchronization.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class SynchroProductJobController : BasePluginController
    {
        private readonly ISynchroProductJobService _synchroService;
        private readonly ILogger _nopLogger;

        public SynchroProductJobController(
                ISynchroProductJobService synchroService,
                ILogger nopLogger)
        {
            _synchroService = synchroService;
            _nopLogger = nopLogger;

        }

        [HttpGet("testConnection")]
        [ServiceFilter(typeof(BasicAuthFilter))]
        public IActionResult Test()
        {
            return Ok(new { message = "SynchroProductJobPlugin is listening" });
        }

        [HttpPost("syncProductsFiles")]
        [ServiceFilter(typeof(BasicAuthFilter))]
        public async Task<IActionResult> SyncProductsFiles([FromBody] ProductFileDTO productFiles)
        {
            // A null payload is rejected here, before any work is queued.
            if (productFiles == null)
            {
                await _nopLogger.ErrorAsync($"Product files is null.");
                return BadRequest(new
                {
                    success = false,
                    message = "Product files is null."
                });
            }

            // Discarded task: the response below does not wait for ExecuteProductFiles, so the
            // client learns only that the files arrived.
            _ = Task.Run(async () =>
            {
                try
                {
                    var importResults = await _synchroService.ExecuteProductFiles(productFiles);
                    // ExternalERPID identifies the item in the log line, next to the import
                    // results.
                    await _nopLogger.InformationAsync($"Received image for {productFiles.ExternalERPID} and processed: " + importResults);

                }
                catch (Exception ex)
                {
                    await _nopLogger.ErrorAsync($"Background sync failed: {ex.Message}; {ex.StackTrace}");
                }
            });

            return Ok(new
            {
                success = true,
                message = "Product files recieved."
            });
        }

        /// <summary>
        /// Accepts JSON or XML bodies and skips the antiforgery check, so clients without a form
        /// token can post.
        /// </summary>
        [HttpPost("syncProducts")]
        [ServiceFilter(typeof(BasicAuthFilter))]
        [IgnoreAntiforgeryToken]
        [Consumes("application/json", "application/xml")]
        public async Task<IActionResult> SyncProducts([FromBody] EnvelopeProductDTO envelope)
        {
            // A null envelope and one with zero products both get 400, so a non-empty product list
            // is needed to start the import.
            if (envelope == null || envelope.Products.Count == 0)
            {
                await _nopLogger.ErrorAsync($"Product list cannot be empty.");
                return BadRequest(new
                {
                    success = false,
                    message = "Product list cannot be empty."
                });
            }

            _ = Task.Run(async () =>
            {
                try
                {
                    var importResults = await _synchroService.Execute(envelope);
                    // The import result text is written as an error-level entry whatever its
                    // content.
                    await _nopLogger.ErrorAsync($"{importResults}");
                }
                catch (Exception ex)
                {
                    await _nopLogger.ErrorAsync($"Background sync failed: {ex.Message}; {ex.StackTrace}");
                }
            });

            // Returned immediately, while product processing goes on after this response.
            return Ok(new
            {
                success = true,
                message = "Products recieved."
            });
        }
    }
}
