/*
 * Sends resolved customer mapping pairs to another plugin through HubSynchronizationRegistry and
 * turns its reply into a CustomerOzHubResponse. SyncResolvedMappingsAsync wraps the pairs in one
 * bulk request, serializes it to JSON and dispatches it under a fixed query name.
 * TryReturnResponse then deserializes the reply text. An empty input list, an empty reply, a null
 * deserialization result and malformed JSON each produce a response object instead of an
 * exception. Exceptions thrown by the dispatch call itself are not caught here.
 */
using Fendalia.Nop.Utils.SynchronizationHandlerRegistry;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCustomers.InterPluginHandlers.Interfaces;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCustomers.InterPluginHandlers.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCustomers.InterPluginHandlers.Implementations
{
    public class CustomerOzHubClient : ICustomerOzHubClient
    {
        private readonly IServiceProvider _serviceProvider;

        public CustomerOzHubClient(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        public async Task<CustomerOzHubResponse> SyncResolvedMappingsAsync(IList<SalesRepresentativeCustomerMappingRequest> items)
        {
            // Null or empty input counts as success, and nothing is dispatched.
            if (items == null || !items.Any())
            {
                return new CustomerOzHubResponse
                {
                    Success = true,
                    Provider = "CustomerOZ"
                };
            }

            var bulkRequest = new SalesRepresentativeCustomerMappingBulkRequest
            {
                Items = items.ToList()
            };

            // The string names the handler that receives the query; the JSON is the serialized
            // bulk request.
            var result = await HubSynchronizationRegistry.DispatchQueryAsync(
                "Fendalia.CustomerOZ.SyncResolvedMappings",
                0,
                JsonSerializer.Serialize(bulkRequest),
                _serviceProvider);
            
            // A null, empty or whitespace-only reply becomes a failed response.
            if (string.IsNullOrWhiteSpace(result))
            {
                return new CustomerOzHubResponse
                {
                    Success = false,
                    Provider = "CustomerOZ",
                    ErrorMessage = "Empty response returned from hub for SyncResolvedMappings."
                };
            }
            
            return TryReturnResponse(result);
        }

        /// <summary>
        /// Default System.Text.Json options match property names case-sensitively, so the hub's
        /// reply must use these exact names. A literal JSON null maps to the first fallback, and
        /// malformed JSON maps to the catch block, which includes the exception message.
        /// </summary>
        private CustomerOzHubResponse TryReturnResponse(string result)
        {
            try
            {
                return JsonSerializer.Deserialize<CustomerOzHubResponse>(result) ?? new CustomerOzHubResponse
                {
                    Success = false,
                    Provider = "CustomerOZ",
                    ErrorMessage = "Hub returned empty or invalid response object."
                };
            }
            catch (Exception ex)
            {
                return new CustomerOzHubResponse
                {
                    Success = false,
                    Provider = "CustomerOZ",
                    ErrorMessage = "Failed to deserialize hub response: " + ex.Message
                };
            }
        }
    }
}
