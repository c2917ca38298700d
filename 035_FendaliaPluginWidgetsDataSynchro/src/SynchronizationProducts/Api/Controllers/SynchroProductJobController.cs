using Fendalia.Plugin.Widgets.DataSynchronization.Shared;
using Fendalia.Plugin.Widgets.DataSynchronization.Shared.Api.Filters;
using Fendalia.Plugin.Widgets.DataSynchronization.Shared.Services.Implementations;
using Fendalia.Plugin.Widgets.DataSynchronization.Shared.Services.Interfaces;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationProducts.Api.DTOs;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationProducts.Services.Interfaces;
using Microsoft.AspNetCore.Mvc;
using Nop.Services.Logging;
using Nop.Web.Framework.Controllers;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationProducts.Api.Controllers;

/// <summary>
/// Calls reach this controller under api/SynchroProductJob; the path segment follows the class
/// name, so renaming the class changes the URL.
/// </summary>
[Route("api/[controller]")]
[ApiController]
public class SynchroProductJobController : BasePluginController
{
    /// <summary>
    /// Work handed to this service runs after the response is sent, so a failure during the import
    /// cannot change the status code the caller gets back.
    /// </summary>
    private readonly FireAndForgetTaskService<ISynchroProductJobService> _fireAndForgetTaskService;
    private readonly ILogger _nopLogger;

    public SynchroProductJobController(
        FireAndForgetTaskService<ISynchroProductJobService> fireAndForgetTaskService,
        ILogger nopLogger) 
    {
        _fireAndForgetTaskService = fireAndForgetTaskService;
        _nopLogger = nopLogger;
    }
    
    /// <summary>
    /// Tests the connection to the service and returns a confirmation message if the process is running.
    /// </summary>
    /// <remarks>This endpoint is useful for verifying that the service is up and reachable.
    /// No parameters are required.</remarks>
    /// <returns>An <see cref="IActionResult"/> containing a response indicating the availability of the process.</returns>
    [HttpGet("testConnection")]
    [ServiceFilter(typeof(BasicAuthFilter))]
    public IActionResult Test()
    {
        // Sits behind the same basic auth filter as the sync endpoint, so a success here also
        // confirms the credentials are accepted.
        return Ok(new { Message = "SynchroProductJobPlugin is listening" });
    }
    
    /// <summary>
    /// Asynchronously validates a batch of products and queues it for background processing.
    /// </summary>
    /// <param name="products">
    /// The payload containing products to process and their related data. Must not be <see langword="null"/> and must include at least one product.
    /// Expected properties include:
    /// - <c>Products</c>: list of products with at least product identifiers and basic data.
    /// - <c>Categories</c>: optional list of product identifiers to assign to categories.
    /// - <c>Stores</c>: optional list of product identifiers to assign to stores.
    /// </param>
    /// <returns>
    /// An <see cref="IActionResult"/> containing:
    /// - <c>200 OK</c> when processing has been queued successfully;
    /// - <c>400 Bad Request</c> when validation fails (for example, <paramref name="products"/> is <see langword="null"/> or the product list is empty).
    /// </returns>
    [HttpPost]
    [ServiceFilter(typeof(BasicAuthFilter))]
    [Route("syncProducts")]
    public async Task<IActionResult> SyncProducts([FromBody] EnvelopeProductDTO? products)
    {
        // Null arrives when the body is empty or is the JSON literal null; every later step would
        // need a non-null envelope.
        if (products == null)
        {
            await _nopLogger.ErrorAsync($"Envelope is null.");

            return BadRequest(new { Success = false, Message = "Envelope is null."});
        }

        // An envelope with units, categories or stores but no products is rejected as well,
        // because those lists only refer to products.
        if (products.Products.Count == 0)
        {
            await _nopLogger.ErrorAsync($"Product list cannot be empty.");

            return BadRequest(new { Success = false, Message = "Product list cannot be empty."});
        }

        // Only queued here; 200 means the batch was accepted, not that it was imported.
        await _fireAndForgetTaskService.EnqueueAsync(processor => processor.Execute(products));

        return Ok(new { Success = true, Message = "Products recieved."});
    }
}
