/*
 * Receives lists of category segments over HTTP behind the BasicAuthFilter and rejects empty or
 * invalid payloads with 400. Valid lists go to ISynchroSegmentJobService on a background task. The
 * caller gets 200 as soon as that task is started, so the sync result and any exception reach only
 * the log, never the response.
 */
using Fendalia.Plugin.Misc.S5SynchroCategories.DTOs;
using Fendalia.Plugin.Misc.S5SynchroCategories.Services;
using Fendalia.Plugin.Misc.S5SynchroCore.Filters;
using Microsoft.AspNetCore.Mvc;
using Nop.Services.Logging;
using Nop.Web.Framework.Controllers;

namespace Fendalia.Plugin.Misc.S5SynchroCategories.Controllers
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
        /// Lets a client check that the endpoint is reachable and that its credentials pass,
        /// without starting a sync.
        /// </summary>
        [HttpGet("testConnection")]
        [ServiceFilter(typeof(BasicAuthFilter))]
        public IActionResult Test()
            => Ok(new { message = "SynchroSegmentJobPlugin is listening" });

        [HttpPost("syncSegments")]
        [ServiceFilter(typeof(BasicAuthFilter))]
        public async Task<IActionResult> SyncSegments([FromBody] List<CategoryDTO> segments)
        {
            // 1) Zahodíme prázdny vstup
            if (segments == null || segments.Count == 0)
            {
                return BadRequest(new
                {
                    success = false,
                    message = "Segment list cannot be empty."
                });
            }

            // 2) Overujeme serverový DTO (ak používate atribúty):
            if (!ModelState.IsValid)
            {
                // Flattens the errors of every model entry into one list of messages for the
                // response body.
                var errors = ModelState.Values
                    .SelectMany(v => v.Errors)
                    .Select(e => e.ErrorMessage);
                return BadRequest(new
                {
                    success = false,
                    message = "Invalid data format",
                    errors
                });
            }

            // 3) Spustíme import na pozadí (fire-and-forget)
            _ = Task.Run(async () =>
            {
                try
                {
                    // Runs after the request has already returned, so the captured segments list
                    // is its only input and the result is only logged.
                    var success = await _synchroService.Execute(segments);
                    await _nopLogger.InformationAsync($"Background sync result: {success}");
                }
                catch (Exception ex)
                {
                    // Nothing awaits this task, so without this catch an exception would go
                    // unobserved instead of being logged.
                    await _nopLogger.ErrorAsync("Background sync failed: " + ex.Message + "; " + ex.StackTrace);
                }
            });

            // 4) Okamžite vrátime 200 OK
            return Ok(new { success = true, message = "Segments recieved." });
        }
    }
}
