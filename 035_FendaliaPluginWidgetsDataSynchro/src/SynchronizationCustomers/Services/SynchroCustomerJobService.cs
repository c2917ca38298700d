/*
 * Synchronizes customers from a named API endpoint or from an envelope handed in, running an
 * update, an insert and a delete processor in that order and waiting on each one before the next
 * starts. Most outcomes go to a StaticLoggerHelper log; the envelope overload also writes to the
 * nopCommerce logger and returns a flag, while the endpoint overload returns message text.
 * ProcessCustomers records the full per-step results in the static log but hands back only a short
 * summary line.
 */
using Fendalia.Nop.Utils.Logging;
using Fendalia.Plugin.Widgets.DataSynchronization.ApiCommunication.Services;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCustomers.DTOs;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCustomers.Services.Helpers;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCustomers.Services
{
    public class SynchroCustomerJobService : ISynchroCustomerJobService
    {
        private readonly ICreateApiRequest _createApiReqeust;
        private readonly CustomerInsertProcessor _Inserter;
        private readonly CustomerUpdateProcessor _Updator;
        private readonly CustomerDeleteProcessor _Deletor;

        /// <summary>
        /// Built in the constructor from a fixed name rather than injected like the other
        /// dependencies.
        /// </summary>
        private readonly StaticLoggerHelper _logger;
        private readonly Nop.Services.Logging.ILogger _nopLogger;

        public SynchroCustomerJobService(ICreateApiRequest createApiRequest,
                CustomerInsertProcessor inserter,
                CustomerUpdateProcessor updator,
                CustomerDeleteProcessor deletor,
                Nop.Services.Logging.ILogger nopLogger
            )
        {
            _createApiReqeust = createApiRequest;
            _Inserter = inserter;
            _Updator = updator;
            _Deletor = deletor;
            _nopLogger = nopLogger;
            _logger = new StaticLoggerHelper("SynchroCustomerJobLog");
        }

        /// <summary>
        /// Unlike the category service, an envelope with an empty Customers list is not refused
        /// here, only a null response or null data; exceptions are written to the static log and
        /// returned as text.
        /// </summary>
        public string Execute(string endpointName)
        {
            if (string.IsNullOrWhiteSpace(endpointName))
            {
                return LogError("Endpoint name cannot be null or empty.");
            }

            try
            {
                var response = _createApiReqeust.CallApi<EnvelopeCustomerDTO>(endpointName);
                return response?.DataObjects != null
                    ? ProcessCustomers(response.DataObjects)
                    : LogError("The API response or its data is null.");
            }
            catch (Exception ex)
            {
                return LogException("Error during customer synchronization", ex);
            }
        }

        public async Task<bool> Execute(EnvelopeCustomerDTO customerDTOlist)
        {
            // Only the Customers list is checked; an empty ShippingAddresses list does not stop
            // the run.
            if (customerDTOlist == null || !customerDTOlist.Customers.Any())
            {
                return await LogErrorAsync("List is null or empty.");
            }
            try
            {
                string outputInfo = ProcessCustomers(customerDTOlist);
                _logger.LogInfo(outputInfo);
                await _nopLogger.InformationAsync($"{nameof(SynchroCustomerJobService)}: Synchronization completed. {outputInfo}");
                return true;
            }
            catch (Exception ex)
            {
                // This path writes only to the nopCommerce logger, not to the static log.
                await _nopLogger.ErrorAsync($"{nameof(SynchroCustomerJobService)}: {ex}"); return false;

            }
        }

        /* Private part */

        private string ProcessCustomers(EnvelopeCustomerDTO customers)
        {
            var stopwatch = System.Diagnostics.Stopwatch.StartNew();

            // Update and delete receive just the customer list, while insert gets the whole
            // envelope and is the only step that also sees ShippingAddresses.
            var updatedCustomers = _Updator.UpdateCustomers(customers.Customers);
            // Wait() wraps any failure in an AggregateException, and that wrapper is what the
            // callers' catch blocks then log.
            updatedCustomers.Wait();
            var insertedCustomers = _Inserter.InsertCustomers(customers);
            insertedCustomers.Wait();
            // The three calls run one after another; each one finishes before the next starts.
            var deletedCustomers = _Deletor.DeleteCustomersAsync(customers.Customers);
            deletedCustomers.Wait();
            stopwatch.Stop();
            // The stopwatch stops after all three calls have finished, so the elapsed time includes
            // the asynchronous work.
            string result = $"Processed {customers.Customers.Count()} customers. Time taken: {stopwatch.Elapsed} Datetime: {DateTime.Now:yyyy-MM-dd HH:mm:ss}.";
            string resultInfo = $@"
                {result}
                
                Update result: {updatedCustomers.Result}
                Insert result: {insertedCustomers.Result}
                Delete result: {deletedCustomers.Result}";

            // The full per-step text goes only to the static log; callers receive just the short
            // count-and-time line.
            _logger.LogSuccess($"{nameof(SynchroCustomerJobService)}: " + resultInfo);

            return result;
        }

        /// <summary>
        /// Writes to the static log only and returns the same text.
        /// </summary>
        private string LogError(string message)
        {
            string info = $"{nameof(SynchroCustomerJobService)}: {message}. Datetime {DateTime.Now}";
            _logger.LogError(info);
            return info;
        }
        /// <summary>
        /// Writes to both loggers, then always returns false so callers can return its result
        /// directly.
        /// </summary>
        private async Task<bool> LogErrorAsync(string message)
        {
            string info = $"{nameof(SynchroCustomerJobService)}: {message}. Datetime {DateTime.Now}";
            _logger.LogError(info);
            await _nopLogger.ErrorAsync(info);
            return false;
        }

        /// <summary>
        /// The exception's ToString output, including its stack trace, is written to the static log
        /// and returned, but not sent to the nopCommerce logger.
        /// </summary>
        private string LogException(string context, Exception ex)
        {
            string info = $"{nameof(SynchroCustomerJobService)}: {context}: {ex}. Datetime {DateTime.Now}";
            _logger.LogError(info);
            return info;
        }
    }
}
