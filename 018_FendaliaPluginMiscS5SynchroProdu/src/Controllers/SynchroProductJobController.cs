/*
 * Exposes the product sync as a web API under nopCommerce's plugin controller base, with one test
 * route and two POST routes, all behind BasicAuthFilter resolved from dependency injection. Each
 * sync route checks its body, hands the work to ISynchroProductJobService on a background task and
 * answers 200 at once. The caller is not told how processing ended; that outcome, and any
 * exception, reaches only the nopCommerce log.
 */
using Fendalia.Plugin.Misc.S5SynchroCore.Filters;
using Fendalia.Plugin.Misc.S5SynchroProduct.DTOs;
using Fendalia.Plugin.Misc.S5SynchroProduct.Services;
using Fendalia.Plugin.Misc.S5SynchroProduct.Services.Helpers;
using Microsoft.AspNetCore.Mvc;
using Nop.Services.Logging;
using Nop.Web.Framework.Controllers;

namespace Fendalia.Plugin.Misc.S5SynchroProduct.Controllers;

/// <summary>
/// The [controller] token takes the class name without its Controller suffix, giving routes such as
/// api/SynchroProductJob/testConnection.
/// </summary>
[Route("api/[controller]")]
[ApiController]
public class SynchroProductJobController : BasePluginController
{
    private readonly ISynchroProductJobService _synchroService;
    private readonly ILogger _nopLogger;

    public SynchroProductJobController
    (
        ISynchroProductJobService synchroService,
        ILogger nopLogger
    )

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
        // Only a null body is rejected; a body whose two collections are empty still passes.
        if (productFiles is null)
        {
            await _nopLogger.ErrorAsync("Product files is null.");
            return BadRequest(new { success = false, message = "Product files is null." });
        }

        // The task is started and never awaited, so the 200 below goes out before processing ends.
        // Exceptions are caught inside the lambda because nothing else observes this task.
        _ = Task.Run(async () =>
        {
            try
            {
                var result = await _synchroService.ExecuteProductFiles(productFiles);
                await _nopLogger.InformationAsync($"Received image for {productFiles.ExternalERPID} and processed: {result.ToString()}");
            }
            catch (Exception ex)
            {
                await _nopLogger.ErrorAsync($"Background sync failed: {ex.Message}; {ex.StackTrace}");
            }
        });
        return Ok(new { success = true, message = "Product files recieved." });
    }

    [HttpPost("syncProducts")]
    [ServiceFilter(typeof(BasicAuthFilter))]
    public async Task<IActionResult> SyncProducts([FromBody] List<ProductDTO> products)
    {
        // A null list and an empty list both get a 400 before any work starts.
        if (products == null || products.Count == 0)
        {
            await _nopLogger.ErrorAsync("Product list cannot be empty.");
            return BadRequest(new { success = false, message = "Product list cannot be empty." });
        }

        _ = Task.Run(async () =>
        {
            try
            {
                var result = await _synchroService.Execute(products);
                await _nopLogger.ErrorAsync($"{result}");
            }
            catch (Exception ex)
            {
                await _nopLogger.ErrorAsync($"Background sync failed: {ex.Message}; {ex.StackTrace}");
            }
        });

        return Ok(new { success = true, message = "Products recieved." });
    }

}
