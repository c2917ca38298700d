/*
 * JSON shapes exchanged with the hub: a bulk request holding a list of mapping pairs, and a reply
 * with a success flag, provider name and optional error.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCustomers.InterPluginHandlers.Models
{
    public class CustomerOzHubResponse
    {
        public bool Success { get; set; }
        public string Provider { get; set; } = "CustomerOZ";
        public string? ErrorMessage { get; set; }
    }

    public class SalesRepresentativeCustomerMappingBulkRequest
    {
        public List<SalesRepresentativeCustomerMappingRequest> Items { get; set; } = new();
    }
}
