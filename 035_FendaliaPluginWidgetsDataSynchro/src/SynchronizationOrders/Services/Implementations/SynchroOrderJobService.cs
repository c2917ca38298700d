/*
 * Sends orders that are not yet synchronized to an external API and writes the results back
 * through the update processor. Execute loads orders from the get processor, sends them to the
 * named endpoint, and passes the list the API returns to the update step.
 * UpdateOrderExtendersAsync skips the API and updates the given list directly. Both paths go
 * through SyncOrdersAsync, which turns every outcome, including exceptions, into a timed message
 * string built by LogAndReturnResult.
 */
using System.Diagnostics;
using Fendalia.Nop.Utils.Logging;
using Fendalia.Plugin.Widgets.DataSynchronization.Shared.Api.Services.Interfaces;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationOrders.Api.DTOs;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationOrders.Services.Helpers;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationOrders.Services.Interfaces;
using Nop.Core.Domain.Customers;
using Nop.Services.Logging;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationOrders.Services.Implementations;

public class SynchroOrderJobService : ISynchroOrderJobService
{
    #region Fields

    private readonly IApiRequestExecutor _createApiRequest;
    private readonly OrderGetProcessor _orderGetProcessor;
    private readonly OrderUpdateProcessor _orderUpdateProcessor;
    /// <summary>
    /// Created here rather than injected. It is passed to the get processor and is not written by
    /// this class itself.
    /// </summary>
    private readonly StaticLoggerHelper _logger;
    private readonly ILogger _nopLogger;

    #endregion

    #region Ctor

    public SynchroOrderJobService(
        IApiRequestExecutor createApiRequest,
        OrderGetProcessor orderGetProcessor,
        OrderUpdateProcessor orderUpdateProcessor,
        ILogger nopLogger)
    {
        _createApiRequest = createApiRequest;
        _orderGetProcessor = orderGetProcessor;
        _orderUpdateProcessor = orderUpdateProcessor;
        _nopLogger = nopLogger;
        _logger = new StaticLoggerHelper("SynchroOrderJobLog");
    }

    #endregion

    #region Methods

    /// <summary>
    /// Synchronizes orders by retrieving from the nop database, sending to an external API, and updating them in the nop database.
    /// </summary>
    /// <param name="endpointName">The API endpoint name for synchronization.</param>
    /// <returns>The result message.</returns>
    public string Execute(string endpointName)
    {
        if (string.IsNullOrWhiteSpace(endpointName))
        {
            // Returned before any order is read. With no stopwatch, the message carries an empty
            // time.
            return LogAndReturnResult("Endpoint name cannot be null or empty.");
        }

        // Blocks on both tasks with Result. An exception while loading orders is thrown from here
        // as an AggregateException, because it happens outside the catch in SyncOrdersAsync.
        // Passing true keeps the outcome out of the nop log, so the returned string is its only
        // record.
        var nonSynchronizedOrdersTask = _orderGetProcessor.GetOrders(_logger);

        return SyncOrdersAsync(endpointName, nonSynchronizedOrdersTask.Result, true).Result;
    }

    /// <summary>
    /// Gets non-synchronized orders.
    /// </summary>
    /// <returns>Task.</returns>
    public async Task<IEnumerable<OrderDTO>> GetNewOrdersAsync()
    {
        var orders = await _orderGetProcessor.GetOrders(_logger);

        // An empty result is only logged; the empty sequence is still returned.
        if (!orders.Any())
        {
            var message = "No non-synchronized orders found.";
            await _nopLogger.InformationAsync(message);
        }

        return orders;
    }

    /// <summary>
    /// Update extender objects in the database.
    /// </summary>
    /// <param name="updatedOrderDTOlist">The updated orders.</param>
    public async Task<bool> UpdateOrderExtendersAsync(IEnumerable<OrderDTO> updatedOrderDTOlist)
    {
        if (!updatedOrderDTOlist.Any())
        {
            var message = "No orders to update, list is empty.";
            await _nopLogger.InformationAsync(message);
            return true;
        }

        // A null endpoint makes SyncOrdersAsync skip the API call and update these DTOs as given,
        // so the "API response is null." branch cannot be reached from here.
        var syncResult = await SyncOrdersAsync(null, updatedOrderDTOlist);

        // Failures are caught inside SyncOrdersAsync and end up in the log message, which is
        // checked here so that a failed update returns false.
        return !syncResult.StartsWith("Error during order synchronization", StringComparison.Ordinal);
    }

    #endregion

    #region Helpers

    private async Task<string> SyncOrdersAsync(
        string? endpointName,
        IEnumerable<OrderDTO> orders,
        bool logOnlyToFilelLogger = false)
    {
        var stopwatch = Stopwatch.StartNew();
        try
        {
            // The sequence is enumerated here and again below; it is not materialized first.
            if (!orders.Any())
            {
                return LogAndReturnResult("No orders to synchronize.", stopwatch, logOnlyToFilelLogger);
            }

            string result;
            IEnumerable<OrderDTO>? orderDTOs = orders;
            if (endpointName is not null)
            {
                // The update step works on the DTOs the API returns, not on the ones sent, so the
                // count in the result is the length of the API's list.
                var apiResponse = _createApiRequest.CallApi<List<OrderDTO>>(endpointName, orders.ToList());
                orderDTOs = apiResponse?.DataObjects;

                if (orderDTOs is null)
                {
                    return LogAndReturnResult("API response is null.", stopwatch, logOnlyToFilelLogger);
                }
            }

            // The processor's result text is appended to the final message.
            result = await _orderUpdateProcessor.UpdateOrders(orderDTOs);

            return LogAndReturnResult($"Processed {orderDTOs.Count()} orders.", stopwatch, logOnlyToFilelLogger, result);
        }
        catch (Exception ex)
        {
            // Any exception from the API call or the update lands here. UpdateOrderExtendersAsync
            // checks this message prefix, so changing the text changes that method's result.
            return LogAndReturnResult("Error during order synchronization: " + ex.Message, stopwatch, logOnlyToFilelLogger, ex.StackTrace);
        }
    }

    private string LogAndReturnResult(
        string message,
        Stopwatch stopwatch = null,
        bool logOnlyToFilelLogger = false,
        string additionalInfo = null)
    {
        stopwatch?.Stop();
        // Example: after a half-second run, "Processed 3 orders." becomes "Processed 3 orders.
        // Time taken: 00:00:00.5000000. Datetime: …" followed by a space and the extra info, which
        // is appended even when it is null.
        var logMessage = $"{message} Time taken: {stopwatch?.Elapsed}. Datetime: {DateTime.Now:yyyy-MM-dd HH:mm:ss}.";

        logMessage += $" {additionalInfo}";
        if (!logOnlyToFilelLogger)
        {
            // The write is not awaited, so the method returns without waiting for it, and any
            // failure in it is not observed here.
            _ = _nopLogger.InformationAsync(logMessage);
        }

        return logMessage;
    }

    #endregion
}
