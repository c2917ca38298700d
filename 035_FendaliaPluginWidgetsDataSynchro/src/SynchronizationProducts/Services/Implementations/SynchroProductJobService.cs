/*
 * Takes an envelope of product DTOs and hands it to the product processor in the background when
 * product synchronization is enabled in settings. Execute loads the settings, returns true
 * straight away when the feature is off, returns false for a null or empty envelope, and otherwise
 * starts ProcessProducts without awaiting it. ProcessProducts turns any exception into a result
 * string and writes that result both to a named static logger and to the nop log.
 */
using Fendalia.Nop.Utils.Logging;
using Fendalia.Plugin.Widgets.DataSynchronization.Shared.Infrastructure.Settings;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationProducts.Api.DTOs;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationProducts.Services.Interfaces;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationProducts.Services.Helpers;
using Nop.Core.Domain.Logging;
using Nop.Services.Catalog;
using Nop.Services.Configuration;
using Nop.Services.Events;
using Nop.Services.Logging;
using System.Diagnostics;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationProducts.Services.Implementations;

internal class SynchroProductJobService : ISynchroProductJobService
{
    private readonly StaticLoggerHelper _logger;
    private readonly ILogger _nopLogger;
    private readonly IProductProcessor _productProcessor;
    private readonly ISettingService _settingService;

    public SynchroProductJobService(
        ProductInsertProcessor inserter,
        ProductDeleteProcessor deletor,
        IProductProcessor productProcessor,
        ILogger nopLogger,
        ISettingService settingService
        )
    {
        _nopLogger = nopLogger;
        _productProcessor = productProcessor;
        _settingService = settingService;

        _logger = new StaticLoggerHelper("SynchroProductJobLog");
    }

    public async Task<bool> Execute(EnvelopeProductDTO envelope)
    {
        var dataSynchronizationSettings = await _settingService.LoadSettingAsync<DataSynchronizationSettings>();

        if (!dataSynchronizationSettings.SynchronizationProductsEnabled)
        {
            return true;
        }

        // The null check comes first so Products is never read on a null envelope.
        if (envelope == null || !envelope.Products.Any())
        {
            return false;
        }

        // The task is discarded, so true means processing was started, not finished; its errors
        // are caught inside ProcessProducts and never reach the caller.
        _ = ProcessProducts(envelope);

        return true;
    }

    private async Task<string> ProcessProducts(EnvelopeProductDTO envelope)
    {
        var result = "";

        try
        {
            result = await _productProcessor.ProcessProducts(envelope);
        }
        catch (Exception e)
        {
            // The message and stack trace become the result string that is logged below and
            // returned in place of the processor's report.
            result = $"Error during processing products: {e.Message}; {e.StackTrace}";
        }

        ((Logger)_logger).LogSuccess($"{nameof(SynchroProductJobService)}: {result}");

        await _nopLogger.InsertLogAsync(LogLevel.Information, result);

        return result;
    }
}
