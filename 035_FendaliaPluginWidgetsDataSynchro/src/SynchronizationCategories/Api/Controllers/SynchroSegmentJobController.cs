/*
 * Exposes an HTTP API through which an external system pushes segment data as categories. It
 * offers a basic-auth-guarded connectivity check and a POST that validates the envelope and hands
 * it to the segment job service to run in the background. The controller never processes the data
 * itself: the fire-and-forget service resolves ISynchroSegmentJobService for each job and calls
 * Execute with the received envelope.
 */
using Fendalia.Plugin.Widgets.DataSynchronization.Shared.Api.Filters;
using Fendalia.Plugin.Widgets.DataSynchronization.Shared.Services.Implementations;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCategories.Api.DTOs;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCategories.Services.Interfaces;
using Microsoft.AspNetCore.Mvc;
using Nop.Services.Plugins;
using Nop.Web.Framework.Controllers;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCategories.Api.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class SynchroSegmentJobController : BasePluginController
    {
        private readonly FireAndForgetTaskService<ISynchroSegmentJobService> _fireAndForgetTaskService;

        public SynchroSegmentJobController(FireAndForgetTaskService<ISynchroSegmentJobService> fireAndForgetTaskService)
        {
            _fireAndForgetTaskService = fireAndForgetTaskService;
        }

        [HttpGet("testConnection")]
        [ServiceFilter(typeof(BasicAuthFilter))]
        public IActionResult Test()
        {
            return Ok(new { message = "SynchroSegmentJobPlugin is listening" });
        }

        [HttpPost("syncSegments")]
        [ServiceFilter(typeof(BasicAuthFilter))]
        public async Task<IActionResult> SyncSegments([FromBody] EnvelopeCategoryDTO envelope)
        {
            // An empty list is rejected before model validation, so a well-formed but empty
            // envelope still gets a 400 response with its own message.
            if (envelope.Categories == null || envelope.Categories.Count == 0)
                return BadRequest(new { success = false, message = "Segment list cannot be empty." });
            // Validation errors from all properties are flattened into a single list of messages
            // for the response body.
            if (!ModelState.IsValid)
                return BadRequest(new { success = false, message = "Invalid data format", errors = ModelState.Values.SelectMany(v => v.Errors).Select(e => e.ErrorMessage) });
            // The response does not wait for the sync, so the caller only learns the data was
            // accepted; failures show up only in the log. The job runs in a scope of its own.
            await _fireAndForgetTaskService.EnqueueAsync(service => service.Execute(envelope));
            return Ok(new { success = true, message = "Segments recieved." });
        }
    }
}
