/*
 * Exposes a Basic-auth-protected endpoint that accepts an envelope of categories and passes them
 * to ISynchroSegmentJobService on a background task. The request answers 200 once the envelope
 * passes the empty check and the model-state check. The sync result or failure is only written to
 * the nopCommerce log.
 */
using Fendalia.Plugin.Widgets.DataSynchronization.ApiCommunication.Filters;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCategories.DTOs;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCategories.Services;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Nop.Services.Logging;
using Nop.Web.Framework.Controllers;

namespace Fendalia.Plugin.Widgets.DataSynchronization.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class SynchroSegmentJobController : BasePluginController
    {
        private readonly ISynchroSegmentJobService _synchroService;
        private readonly ILogger _nopLogger;

        public SynchroSegmentJobController(ISynchroSegmentJobService synchroService, ILogger nopLogger)
        {
            _synchroService = synchroService;
            _nopLogger = nopLogger;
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
                message = "SynchroSegmentJobPlugin is listening"
            });
        }

        [ServiceFilter(typeof(BasicAuthFilter))]
        [HttpPost("syncSegments")]
        public async Task<IActionResult> SyncSegments([FromBody] EnvelopeCategoryDTO envelope)
        {
            // The null-conditional covers both a missing body and a missing Categories list, and
            // either one gives 400.
            if (envelope?.Categories == null || envelope.Categories.Count == 0)
                return BadRequest(new
                {
                    success = false,
                    message = "Segment list cannot be empty."
                });

            // Binding errors are flattened into a list of messages in the 400 body, since
            // automatic validation responses are suppressed at startup.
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
            var scopeFactory = HttpContext.RequestServices.GetRequiredService<IServiceScopeFactory>();
            // The scope factory is taken from the request's services before the task starts,
            // because the lambda may run after the request has ended. The task is discarded, so
            // the response does not wait for it.
            _ = Task.Run(async () =>
            {
                // The using disposes the scope, together with the service and logger resolved from
                // it, only when the lambda finishes, after the result or error is logged.
                using var scope = scopeFactory.CreateScope();
                var synchroService = scope.ServiceProvider.GetRequiredService<ISynchroSegmentJobService>();
                var nopLogger = scope.ServiceProvider.GetRequiredService<ILogger>();
                try
                {
                    // The work runs outside the request, so the service and logger are
                    // resolved from a scope of its own.
                    var result = await synchroService.Execute(envelope.Categories);
                    // The result is only logged; the client never sees it.
                    await nopLogger.InformationAsync($"Background sync result: {result}");
                }
                catch (Exception ex)
                {
                    await nopLogger.ErrorAsync($"Background sync failed: {ex.Message}; {ex.StackTrace}");
                }
            });

            // Success here means the segments were accepted, not that they were synchronized.
            return Ok(new
            {
                success = true,
                message = "Segments recieved."
            });
        }
    }
}
