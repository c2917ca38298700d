/*
 * Receives price-list envelopes over HTTP and processes them in the background. Both actions
 * require BasicAuthFilter, which ServiceFilter resolves from dependency injection. SyncPriceLists
 * queues the processing on the thread pool and answers 200 at once, so the HTTP response only
 * confirms receipt. The processing outcome appears only in the log.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Fendalia.Nop.Utils.Logging;
using Fendalia.Plugin.Widgets.DataSynchronization.ApiCommunication;
using Fendalia.Plugin.Widgets.DataSynchronization.ApiCommunication.DTOs;
using Fendalia.Plugin.Widgets.DataSynchronization.ApiCommunication.Filters;
using Fendalia.Plugin.Widgets.DataSynchronization.ApiCommunication.Services;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationPriceLists.DTOs;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationPriceLists.Mappers;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationPriceLists.Services;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationPriceLists.Utils;
using Nop.Core.Domain.Catalog;
using Nop.Services.Catalog;
using Nop.Services.Logging;
using Nop.Web.Framework.Controllers;

namespace Fendalia.Plugin.Widgets.DataSynchronization.Controllers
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
            return Ok(new { message = "SynchroPriceListController is listening" });
        }

        [HttpPost("SyncPriceLists")]
        [ServiceFilter(typeof(BasicAuthFilter))]
        public async Task<IActionResult> SyncPriceLists(PriceListEnvelopeDTO envelope)
        {

            // Fire-and-forget: the task is discarded and nothing awaits it, so exceptions have to
            // be caught inside, where the catch below logs them with their stack trace.
            _ = Task.Run(async () =>
            {
                try
                {
                    // Sets the static logger's output folder before the services run, on every
                    // request.
                    StaticLogger.ConfigureStaticLoggerForNetStandard("C:\\Weby\\shop.example\\Log");
                    // Price lists are processed before price levels, one after the other, from the
                    // same envelope. If the first step throws, the second is skipped and only the
                    // error is logged.
                    string priceListSynchroResult = await _priceListService.ProcessPriceLists(envelope);
                    string priceLevelSynchroResult = await _priceLevelService.ProcessPriceLevels(envelope);
                    await _nopLogger.InformationAsync($"Received Price Lists and processed with result: {priceListSynchroResult}.");
                    await _nopLogger.InformationAsync($"Received Price Levels and processed with result: {priceLevelSynchroResult}.");

                }
                catch (Exception ex)
                {
                    await _nopLogger.ErrorAsync($"Background sync failed: {ex.Message}; {ex.StackTrace}");
                }
            });
            // Sent as soon as the task is queued, before processing has started or finished.
            return Ok(new
            {
                success = true,
                message = "Price lists files recieved."
            });
        }
    }
}
