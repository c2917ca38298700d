using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCustomers.InterPluginHandlers.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCustomers.InterPluginHandlers.Interfaces
{
    /// <summary>
    /// Sends resolved sales representative to customer pairs to the CustomerOZ plugin through the
    /// hub.
    /// </summary>
    public interface ICustomerOzHubClient
    {
        Task<CustomerOzHubResponse> SyncResolvedMappingsAsync(IList<SalesRepresentativeCustomerMappingRequest> items);
    }
}
