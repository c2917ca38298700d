/*
 * Receives price-list data over an HTTP API whose endpoints both pass through the basic-auth
 * filter. The POST handler starts a background task and replies at once. That task gives the
 * envelope to the price-list service and then to the price-level service, and logs their result
 * strings. The caller's success reply confirms only receipt. Processing outcomes and failures
 * reach only the nop logger.
 */
using Fendalia.Plugin.Misc.S5SynchroCore.Filters;
using Fendalia.Plugin.Widgets.PriceList.DTOs;
using Fendalia.Plugin.Widgets.PriceList.Services;
using Microsoft.AspNetCore.Mvc;
using Nop.Core.Domain.Customers;
using Nop.Services.Logging;
using Nop.Web.Framework.Controllers;
using System;
using System.Threading.Tasks;

namespace Fendalia.Plugin.Widgets.PriceList.Controller
{
    [Route("api/[controller]")]
    [ApiController]
    public class SynchroPriceListController : BasePluginController
    {
        private readonly ILogger _nopLogger;
        private readonly IPriceLevelService _priceLevelService;
        private readonly IPriceListService _priceListService;

        public SynchroPriceListController(
            ILogger nopLogger,
            IPriceListService priceListService,
            IPriceLevelService priceLevelService)
        {
            _nopLogger = nopLogger;
            _priceListService = priceListService;
            _priceLevelService = priceLevelService;
        }

        [HttpGet("testConnection")]
        [ServiceFilter(typeof(BasicAuthFilter))]
        public IActionResult Test()
        {
            // Performs no work, so callers can check reachability and credentials without sending
            // data.
            return Ok(new { message = "SynchroPriceListController is listening" });
        }

        [HttpPost("SyncPriceLists")]
        [ServiceFilter(typeof(BasicAuthFilter))]
        public async Task<IActionResult> SyncPriceLists(PriceListEnvelopeDTO envelope)
        {
            // The result is discarded so the response does not wait. The catch below is the only
            // place background exceptions are seen.
            _ = Task.Run(async () =>
            {
                try
                {
                    // Lists run before levels. If this throws, levels are skipped and neither
                    // result is logged.
                    string priceListSynchroResult = await _priceListService.ProcessPriceLists(envelope);
                    string priceLevelSynchroResult = await _priceLevelService.ProcessPriceLevels(envelope);
                    await _nopLogger.InformationAsync(
                        $"Received Price Lists and processed with result: {priceListSynchroResult}.");
                    await _nopLogger.InformationAsync(
                        $"Received Price Levels and processed with result: {priceLevelSynchroResult}.");
                }
                catch (Exception ex)
                {
                    await _nopLogger.ErrorAsync($"Background sync failed: {ex.Message}; {ex.StackTrace}");
                }
            });

            // Returned before background processing finishes, so it reports success even if that
            // processing later fails.
            return Ok(new { success = true, message = "Price lists files recieved." });
        }
    }
}
