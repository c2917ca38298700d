/*
 * Runs one customer synchronization for an envelope of customers, OZs, shipping addresses and OZ
 * mappings, but only when the plugin settings enable it. It first makes sure the "Address Type"
 * dropdown attribute exists, along with its "Billing" and "Delivery" values. Then it runs the
 * update, insert and delete processors one after another and afterwards the sales-representative
 * mapping. A summary goes to a dedicated log, and a completion line goes to the nopCommerce
 * logger. Exceptions raised while processing are caught and logged rather than rethrown.
 */
using Fendalia.Nop.Utils.Logging;
using Fendalia.Plugin.Widgets.DataSynchronization.Shared.Infrastructure.Settings;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCustomers.Api.DTOs;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCustomers.Core.Domain;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCustomers.InterPluginHandlers.Interfaces;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCustomers.Services.Helpers;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCustomers.Services.Interfaces;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Data;
using Nop.Services.Configuration;
using Nop.Services.Logging;
using System.Diagnostics;
using System.Text;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCustomers.Services.Implementations 
{
    internal class SynchroCustomerJobService : ISynchroCustomerJobService
    {

        private readonly CustomerInsertProcessor _Inserter;
        private readonly CustomerUpdateProcessor _Updator;
        private readonly CustomerDeleteProcessor _Deletor;
        private readonly SalesRepresentativeProcessor _customerSalesRepresentativeMapper;
        private readonly IRepository<CustomerExtender> _customerExtenderRepository;
        /// <summary>
        /// Created here with the log name "SynchroCustomerJobLog" rather than injected, unlike the
        /// other dependencies.
        /// </summary>
        private readonly StaticLoggerHelper _logger;
        private readonly ILogger _nopLogger;
        private readonly IRepository<AddressAttribute> _addressAttributeRepository;
        private readonly IRepository<AddressAttributeValue> _addressAttributeValueRepository;
        private readonly ISettingService _settingService;
        private readonly ICustomerOzHubClient _hubClient;

        public SynchroCustomerJobService(
            CustomerInsertProcessor inserter,
            CustomerUpdateProcessor updator, 
            CustomerDeleteProcessor deletor, 
            SalesRepresentativeProcessor customerSalesRepresentativeMapper, 
            IRepository<CustomerExtender> customerExtenderRepository, 
            IRepository<AddressAttribute> addressAttributeRepository, 
            IRepository<AddressAttributeValue> addressAttributeValueRepository, 
            ICustomerOzHubClient hubClient, 
            ILogger nopLogger,
            ISettingService settingService)
        {

            _Inserter = inserter;
            _Updator = updator;
            _Deletor = deletor;
            _customerSalesRepresentativeMapper = customerSalesRepresentativeMapper;
            _customerExtenderRepository = customerExtenderRepository;
            _addressAttributeRepository = addressAttributeRepository;
            _addressAttributeValueRepository = addressAttributeValueRepository;
            _nopLogger = nopLogger;
            _settingService = settingService;
            _hubClient = hubClient;
            _logger = new StaticLoggerHelper("SynchroCustomerJobLog");
        }

        public string Execute(string endpointName)
        {
            return "Obsolete";
        }

        /// <summary>
        /// Returns false when synchronization is disabled, the envelope is null, or it has no
        /// Customers. An envelope that holds only OZs is therefore skipped.
        /// </summary>
        public async Task<bool> Execute(EnvelopeCustomerDTO customerDTOlist)
        {
            var settings = await _settingService.LoadSettingAsync<DataSynchronizationSettings>();

            if (!settings.SynchronizationCustomersEnabled)
                return false;

            if (customerDTOlist == null || !customerDTOlist.Customers.Any()) 
                return false;

            // The summary string returned by ProcessCustomers is discarded. True is returned even
            // when processing failed, because the failure is caught inside ProcessCustomers.
            await ProcessCustomers(customerDTOlist);

            return true;
        }

        private async Task<string> ProcessCustomers(EnvelopeCustomerDTO customers)
        {
            var stopwatch = Stopwatch.StartNew();
            string shortResult = "";
            string result = string.Empty;

            try
            {
                _logger.LogInfo("Checking attributes");
                // The returned attribute is needed by the next call, which attaches the values to
                // it.
                var addressAttribute = await Fendalia.Nop.Utils.Helpers.AddressAttributeHelper.EnsureAddressAttributeAsync(_addressAttributeRepository, "Address Type", AttributeControlType.DropdownList, true, 1);

                _logger.LogInfo("Checking attributes values");
                // Ensures both values exist under the attribute just obtained.
                await Fendalia.Nop.Utils.Helpers.AddressAttributeHelper.EnsureAddressAttributeValuesExistsAsync(_addressAttributeValueRepository, addressAttribute, new List<string> {"Billing", "Delivery" });

                _logger.LogInfo("Starting synchro...");

                // The OZs join the customers here for the update and delete; the inserter adds them
                // to its own list.
                var customersList = customers.Customers.Concat(customers.OZs).ToList();

                // Update, insert and delete run one after another and finish before the mapping
                // runs, so that extenders for new customers and OZs can be found.
                var updateTask = _Updator.UpdateCustomers(customersList);
                await updateTask;
                // The inserter receives the whole envelope, not the merged list.
                var insertTask = _Inserter.InsertCustomers(customers);
                await insertTask;
                // Delete is the only step that also receives the envelope's shipping addresses.
                var deleteTask = _Deletor.DeleteCustomersAsync(customersList, customers.ShippingAddresses);
                await deleteTask;
                // The mapping gets a fresh StringBuilder, and its returned result is written only
                // into the success log below.
                var SalesRepresentativeResult = await _customerSalesRepresentativeMapper.ProcessSalesRepresentatives(customers.OZMapping, new StringBuilder());

                // Elapsed time covers update, insert, delete and the sales-representative step.
                stopwatch.Stop();

                // The count is of the envelope's customers; the OZs are not in it.
                shortResult = $"Processed {customers.Customers.Count()} customers. " +
                        $"Time taken: {stopwatch.Elapsed} " +
                        $"Datetime: {DateTime.Now:yyyy-MM-dd HH:mm:ss}.";

          

                // Each task has finished here; a faulted one already threw at its await, caught
                // below.
                var resultInfoLog =
            $@"
                {shortResult}
                
                Update result: {updateTask.Result}
                Insert result: {insertTask.Result}
                Delete result: {deleteTask.Result}
                OZMappings result: {SalesRepresentativeResult}";

                // On success this log entry is the only place the per-step results appear.
                _logger.LogSuccess("SynchroCustomerJobService: " + resultInfoLog);
            }
            catch (Exception ex)
            {
                // shortResult is still empty here, so a failed run returns an empty string.
                result = "Error during processing customers: " + ex.Message + "; " + ex.StackTrace;
            }

            // After a successful run, result is still empty, so this logs an empty line.
            _logger.LogInfo(result);

            // Runs on both the success and the failure path. The error text appears only when an
            // exception was caught.
            await _nopLogger.InformationAsync("SynchroCustomerJobService: Synchronization completed. " + result);

            // Returns the processed count with timing on success, or an empty string after an
            // error.
            return shortResult;
        }

    }
}
