/*
 * Receives a price-list envelope over HTTP behind a basic-auth filter, answers at once, and runs
 * the synchronization on a background task. That task opens its own DI scope and resolves the
 * platform logger and two processing services. It processes price lists first, then price levels,
 * and logs each result both to a static file logger and to the platform log. An exception in
 * either step is logged, and it ends the run. The HTTP reply does not depend on how processing
 * turns out.
 */
using Fendalia.Plugin.Widgets.DataSynchronization.Shared.Api.Filters;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationPriceLists.Api.DTOs;
using Fendalia.Nop.Utils.Logging;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationPriceLists.Services.Interfaces;
using Nop.Core.Domain.Customers;
using Nop.Services.Logging;
using Nop.Web.Framework.Controllers;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationPriceLists.Api.Controller;

[Route("api/[controller]")]
[ApiController]
public class SynchroPriceListController : BasePluginController
{
    /// <summary>
    /// Used to open a scope for the background work.
    /// </summary>
    private readonly IServiceScopeFactory _serviceScopeFactory;

    public SynchroPriceListController(IServiceScopeFactory serviceScopeFactory)
    {
        _serviceScopeFactory = serviceScopeFactory;
    }

    /// <summary>
    /// Lets a caller check the route and its credentials without sending any data.
    /// </summary>
    [HttpGet("testConnection")]
    [ServiceFilter(typeof(BasicAuthFilter))]
    public IActionResult Test()
    {
        return Ok(new { message = "SynchroPriceListController is listening" });
    }

    [HttpPost("SynchroPriceList")]
    [ServiceFilter(typeof(BasicAuthFilter))]
    public async Task<IActionResult> SyncPriceLists(PriceListEnvelopeDTO envelope)
    {
        // The task is discarded, so the reply below is sent before processing ends, and the caller
        // never sees results or errors.
        _ = Task.Run(async () =>
        {
            // The request's services end with the response, so the work takes its own.
            using var scope = _serviceScopeFactory.CreateScope();
            var _nopLogger = scope.ServiceProvider.GetRequiredService<ILogger>();
            var _priceListService = scope.ServiceProvider.GetRequiredService<IPriceListService>();
            var _priceLevelService = scope.ServiceProvider.GetRequiredService<IPriceLevelService>();
            try
            {
                // Configures the static logger on every run, before it is first used.
                StaticLogger.ConfigureStaticLoggerForNetStandard(@"C:\Weby\shop.example\Log");
                StaticLogger.LogInfo($"Started background sync for Price Lists. Got {envelope.PriceLists.Count()} PLs, {envelope.PriceListPrices.Count()} PLPs, {envelope.PriceListCustomerMappings.Count()} PLCMs");
                // Both services receive the whole envelope; the price-level step starts only after
                // this one completes.
                var resultPriceListsMessage = await _priceListService.ProcessPriceLists(envelope);
                StaticLogger.LogInfo("Received Price Lists and processed with result: " + resultPriceListsMessage + ".");
                await _nopLogger.InformationAsync("Received Price Lists and processed with result: " + resultPriceListsMessage + ".");
                
                StaticLogger.LogInfo($"Started background sync for Price Leveles. Got {envelope.PriceLevels.Count()} PLs, {envelope.PriceLevelPriceListMappings.Count()} PLPLMs, {envelope.PriceLevelCustomerMappings.Count()} PLCMs, , {envelope.PriceLevelPrices.Count()} PLPs");
                var resultPriceLevelsMessage = await _priceLevelService.ProcessPriceLevels(envelope);
                StaticLogger.LogInfo("Received Price Levels and processed with result: " + resultPriceLevelsMessage + ".");
                await _nopLogger.InformationAsync("Received Price Levels and processed with result: " + resultPriceLevelsMessage + ".");
            }
            catch (Exception ex)
            {
                // Message and stack trace are concatenated into one line, and the same line is
                // sent to both sinks.
                StaticLogger.LogError("Background sync failed: " + ex.Message + "; " + ex.StackTrace);
                await _nopLogger.ErrorAsync("Background sync failed: " + ex.Message + "; " + ex.StackTrace);
            }
        });
        // Sent right after scheduling, whether or not the background work later succeeds.
        return Ok(new { Success = true, Message = $"Price lists files recieved." });
    }
}
