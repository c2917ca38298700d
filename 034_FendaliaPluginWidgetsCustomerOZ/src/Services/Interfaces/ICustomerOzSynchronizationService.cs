using System.Threading.Tasks;
using System.Collections.Generic;
using Fendalia.Plugin.Widgets.CustomerOZ.InterPluginHandlers.Models;

namespace Fendalia.Plugin.Widgets.CustomerOZ.Services.Interfaces;

public interface ICustomerOzSynchronizationService
{
    /// <summary>
    /// Takes a batch of mapping requests and asynchronously synchronizes them, returning one
    /// response for the whole batch.
    /// </summary>
    Task<CustomerOzHubResponse> SyncResolvedMappingsAsync(IList<SalesRepresentativeCustomerMappingRequest> items);
}
