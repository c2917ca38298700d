using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Nop.Services.Logging;
using Fendalia.Nop.Utils.Logging;
using System.Diagnostics;
using Fendalia.Plugin.Misc.S5SynchroOrder.Services.Helpers;
using Fendalia.Plugin.Misc.S5SynchroCore.Services;
using Fendalia.Plugin.Misc.S5SynchroOrder.DTOs;

namespace Fendalia.Plugin.Misc.S5SynchroOrder.Services
{
    public class SynchroOrderJobService : ISynchroOrderJobService
    {
        #region Fields

        private readonly ICreateApiRequest _createApiRequest;
        private readonly OrderGetProcessor _orderGetProcessor;
        private readonly OrderUpdateProcessor _orderUpdateProcessor;
        private readonly StaticLoggerHelper _logger;
        private readonly ILogger _nopLogger;

        #endregion

        #region Ctor

        public SynchroOrderJobService(ICreateApiRequest createApiRequest,
            OrderGetProcessor orderGetProcessor,
            OrderUpdateProcessor orderUpdateProcessor,
            ILogger nopLogger)
        {
            _createApiRequest = createApiRequest;
            _orderGetProcessor = orderGetProcessor;
            _orderUpdateProcessor = orderUpdateProcessor;
            _nopLogger = nopLogger;

            // Initialize the static file logger
            _logger = new StaticLoggerHelper("SynchroOrderJobLog");
        }

        #endregion

        #region methods

        /// <summary>
        /// Executes the synchronization process for a given endpoint.
        /// </summary>
        /// <param name="endpointName">The name of the API endpoint to synchronize with.</param>
        /// <returns>A string indicating the result of the synchronization process.</returns>
        public string Execute(string endpointName)
        {
            if (string.IsNullOrWhiteSpace(endpointName))
            {
                // Returns before any orders are read, so an empty name never reaches the
                // interface.
                return LogAndReturnResult("Endpoint name cannot be null or empty.");
            }
            // The file logger is passed on so the processor writes to the same job log.
            var orders = _orderGetProcessor.GetOrders(_logger);
            // Blocking on .Result makes this synchronous; a fault in either task surfaces here as
            // an AggregateException, not as a returned message.
            return SyncOrdersAsync(endpointName, orders.Result, true).Result;
        }

        /// <summary>
        /// Gets the orders that have not been synchronized yet.
        /// </summary>
        /// <returns>The collection of non-synchronized orders.</returns>
        public async Task<IEnumerable<OrderDTO>> GetNewOrdersAsync()
        {
            var orders = await _orderGetProcessor.GetOrders(_logger);
            if (!orders.Any())
            {
                var message = "No non-synchronized orders found.";
                await _nopLogger.InformationAsync(message);
            }
            return orders;
        }

        /// <summary>
        /// Returns false when the update step fails; SyncOrdersAsync turns exceptions into a
        /// message, which is checked here.
        /// </summary>
        public async Task<bool> UpdateOrderExtendersAsync(IEnumerable<OrderDTO> updatedOrderDTOlist)
        {
            if (!updatedOrderDTOlist.Any())
            {
                var message = "No orders to update, list is empty.";
                await _nopLogger.InformationAsync(message);
                return true;
            }
            // A null endpoint skips the interface call, so the given orders are applied as if they
            // were the reply.
            var result = await SyncOrdersAsync(endpointName: null, updatedOrderDTOlist, logOnlyToFilelLogger: false);
            return !result.StartsWith("Error during order synchronization: ");
        }

        /// <summary>
        /// Synchronizes orders by sending them to the specified API endpoint and updating them if successful.
        /// </summary>
        /// <param name="endpointName">The name of the API endpoint to synchronize with.</param>
        /// <param name="orders">The collection of nonsynchronized orders to be sent to the API endpoint.</param>
        /// <returns>A string indicating the result of the synchronization process.</returns>
        private async Task<string> SyncOrdersAsync(string endpointName, IEnumerable<OrderDTO> orders, bool logOnlyToFilelLogger = false)
        {
            var stopwatch = Stopwatch.StartNew();
            try
            {
                // Any() may enumerate a lazy sequence; it is enumerated again by ToList or by the
                // update step.
                if (!orders.Any())
                {
                    return LogAndReturnResult("No orders to synchronize.", stopwatch, logOnlyToFilelLogger);
                }
                // With an endpoint, only the orders in the reply are updated, not the ones sent.
                var orderDTOs = endpointName != null ? 
                    _createApiRequest.CallApi<List<OrderDTO>>(endpointName, orders.ToList())?.DataObjects
                    : orders;
                // Also reached when the call itself returns null, because of the ?. operator.
                if (orderDTOs == null)
                {
                    return LogAndReturnResult("API response is null.", stopwatch, logOnlyToFilelLogger);
                }
                var additionalInfo = await _orderUpdateProcessor.UpdateOrders(orderDTOs);
                // The count reflects the reply, which may differ from the number of orders sent.
                return LogAndReturnResult($"Processed {orderDTOs.Count()} orders.", stopwatch, logOnlyToFilelLogger, additionalInfo);
            }
            catch (Exception ex)
            {
                // Every exception becomes a result string, so callers never see a throw from here.
                return LogAndReturnResult("Error during order synchronization: " + ex.Message, stopwatch, logOnlyToFilelLogger, ex.StackTrace);
            }
        }

        private string LogAndReturnResult(string message, Stopwatch stopwatch = null, bool logOnlyToFilelLogger = false, string additionalInfo = null)
        {
            stopwatch?.Stop();
            // Without a stopwatch, as on the empty-name path, the elapsed time prints as blank.
            var resultMessage = $"{message} Time taken: {stopwatch?.Elapsed}. Datetime: {DateTime.Now:yyyy-MM-dd HH:mm:ss}.";
            resultMessage += " " + additionalInfo;
            if (!logOnlyToFilelLogger)
            {
                // The logging task is not awaited, so the message is returned before the write
                // completes.
                _nopLogger.InformationAsync(resultMessage);
            }
            return resultMessage;
        }
        #endregion
    }
}
