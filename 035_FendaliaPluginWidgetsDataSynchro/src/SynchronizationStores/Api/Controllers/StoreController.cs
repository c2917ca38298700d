/*
 * Exposes a POST endpoint at api/Store/syncStores, guarded by a basic-auth service filter, that
 * passes the received store envelope to the store container helper and logs the result it returns.
 */
using Fendalia.Plugin.Widgets.DataSynchronization.Shared.Api.Filters;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationStores.Api.DTOs;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationStores.Services.Implementations;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Nop.Web.Framework.Controllers;
using ILogger = Microsoft.Extensions.Logging.ILogger<Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationStores.Api.Controllers.StoreController>;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationStores.Api.Controllers;

[Route("api/[controller]")]
[ApiController]
public class StoreController : BasePluginController
{
    private readonly StoreContainerHelper _StoreContainerHelper;
    private readonly ILogger _nopLogger;

    public StoreController(ILogger nopLogger, StoreContainerHelper _storeContainerHelper)
    {
        _StoreContainerHelper = _storeContainerHelper;
        _nopLogger = nopLogger;
    }

    /// <summary>
    /// ServiceFilter resolves BasicAuthFilter from the service container, so it has to be
    /// registered there for this action to run.
    /// </summary>
    [HttpPost("syncStores")]
    [ServiceFilter(typeof(BasicAuthFilter))]
    public async Task<IActionResult> SyncStores(EnvelopeStoreDTO envelope)
    {
        var result = await _StoreContainerHelper.ProcessStores(envelope!);

        _nopLogger.LogInformation($"Received Stores and processed with result: {result}.");

        // The reply does not depend on the result the helper returned.
        return Ok(new { Success = true, Message = "Stores recieved." });
    }
}
