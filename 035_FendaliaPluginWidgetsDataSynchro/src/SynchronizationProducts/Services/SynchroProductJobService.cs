using Fendalia.Nop.Utils.Logging;
using Fendalia.Plugin.Widgets.DataSynchronization.ApiCommunication.Services;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationProducts.DTOs;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationProducts.Services.Helpers;
using Nop.Services.Logging;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationProducts.Services
{
    /// <summary>
    /// Entry point for product synchronization, either by pulling an envelope from a named endpoint
    /// or by taking one that was already received.
    /// </summary>
    public class SynchroProductJobService : ISynchroProductJobService
    {
        #region Fields
        private readonly ICreateApiRequest _CreateApiReqeust;
        private readonly ProductInsertProcessor _Inserter;
        private readonly ProductUpdateProcessor _Updator;
        private readonly ProductDeleteProcessor _Deletor;
        private readonly StaticLoggerHelper _logger;
        private readonly ILogger _nopLogger;
        private readonly ProductProcessor _productProcessor;
        #endregion

        #region Ctor
        /// <summary>
        /// The file log is always written under the "SynchroProductJobLog" name. The nop logger is
        /// used only by the envelope overload and by the async error helper.
        /// </summary>
        public SynchroProductJobService(ICreateApiRequest createApiRequest, ProductInsertProcessor inserter, ProductUpdateProcessor updator, ProductDeleteProcessor deletor, ProductProcessor productProcessor, ILogger nopLogger)
        {
            _CreateApiReqeust = createApiRequest;
            _Inserter = inserter;
            _Updator = updator;
            _Deletor = deletor;
            _nopLogger = nopLogger;
            _productProcessor = productProcessor;
            _logger = new StaticLoggerHelper("SynchroProductJobLog");
        }
        #endregion
        /// <summary>
        /// Executes the synchronization process for a specified endpoint.
        /// </summary>
        /// <param name="endpointName">The name of the API endpoint to retrieve product data from.</param>
        /// <returns>A status message indicating the result of the synchronization process.</returns>
        public string Execute(string endpointName)
        {
            // Null, empty and whitespace-only names are rejected before any request is made. The
            // error text is returned instead of thrown, so callers always get a string.
            if (string.IsNullOrWhiteSpace(endpointName))
            {
                return LogError("Endpoint name cannot be null or empty.");
            }

            // Any exception from the call or from processing is caught and turned into the
            // returned status text, so this overload never throws to its caller.
            try
            {
                // Retrieve data from the specified endpoint
                var result = _CreateApiReqeust.CallApi<EnvelopeProductDTO>(endpointName, null);
                
                // Process the received data or log error if data is invalid
                return result?.DataObjects != null ? ProcessProducts(result.DataObjects) : LogError("The API response or its data is null.");
            }
            catch (Exception ex)
            {
                // Log any exceptions that occur during the process
                return LogException("Error during product synchronization", ex);
            }
        }

        /// <summary>
        /// Executes the synchronization process for the supplied product envelope.
        /// </summary>
        /// <param name="envelope">The envelope holding the product data to process.</param>
        /// <returns>True when the products were processed, otherwise false.</returns>
        public async Task<bool> Execute(EnvelopeProductDTO envelope)
        {
            // Validate that there is data to process
            if (envelope == null || !envelope.Products.Any())
            {
                // An envelope with no products is reported as not processed. Units and category
                // assignments alone do not trigger any work.
                return false;
            }

            // Processing failures are logged to both the file log and the nop log, and reported as
            // false rather than rethrown.
            try
            {
                // Process the received data
                ProcessProducts(envelope);
                // The status message from processing is discarded here, so true only means that no
                // exception occurred.
                return true;
            }
            catch (Exception ex)
            {
                // Log any exceptions that occur during the process
                LogException("Processing products failed", ex);
                // Only the exception message goes to the nop log. The full exception, including
                // the stack trace, goes to the file log.
                await _nopLogger.ErrorAsync("Execute error: " + ex.Message, null, null);
                return false;
            }
        }

        /// <summary>
        /// Executes the synchronization process for product attachment files and images.
        /// </summary>
        /// <param name="products">The product file data to process.</param>
        /// <returns>True once the product files have been processed.</returns>
        public async Task<bool> ExecuteProductFiles(ProductFileDTO products)
        {
            // Attachments and images are matched to existing products through the external ERP
            // identifier. This method reports true whenever the call completes, and any exception
            // propagates to the caller.
            await _Updator.ProcessFilesByExternalID(products);

            return true;
        }

        /// <summary>
        /// Processes synchronized product data based on the examination of ERP identifiers, compares versions, and decides upon insertion, updates, or deletions.
        /// </summary>
        /// <param name="envelope">The envelope containing the new set of product definitions.</param>
        private string ProcessProducts(EnvelopeProductDTO envelope)
        {
            // The processor's result is awaited synchronously, so this method blocks until all
            // inserts, updates and deletes are finished.
            var logMessage = _productProcessor.ProcessProducts(envelope);

            // Log the result of product processing
            _logger.LogSuccess($"{nameof(SynchroProductJobService)}: {logMessage.Result}");

            // The same text that was logged as a success is returned as the status message.
            return logMessage.Result;
        }

        // Helper method to log an error message and return it
        private string LogError(string message)
        {
            // A local timestamp is appended so that entries stay ordered within the file log.
            string logMessage = $"{nameof(SynchroProductJobService)}: {message}. Datetime {DateTime.Now}";
            _logger.LogError(logMessage);
            return logMessage;
        }

        /// <summary>
        /// Same format as LogError, but it also writes to the nop log and always returns false, so
        /// callers can return its result directly.
        /// </summary>
        private async Task<bool> LogErrorAsync(string message)
        {
            string logMessage = $"{nameof(SynchroProductJobService)}: {message}. Datetime {DateTime.Now}";
            _logger.LogError(logMessage);
            await _nopLogger.ErrorAsync(logMessage, null, null);
            return false;
        }

        // Helper method to log exceptions and return the formatted message
        private string LogException(string context, Exception ex)
        {
            // The whole exception is formatted, including inner exceptions and the stack trace,
            // not just the message.
            string logMessage = $"{nameof(SynchroProductJobService)}: {context}: {ex}. Datetime {DateTime.Now}";
            _logger.LogError(logMessage);
            return logMessage;
        }
    }
}
