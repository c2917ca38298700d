/*
 * Handles the hub query registered in CustomerOzStartup: deserializes the payload into a bulk
 * mapping request, passes its items to the synchronization service and returns the service's
 * response serialized as JSON. A payload of JSON null, or one with Items set to null, gets a
 * failure response instead.
 */
using Fendalia.Plugin.Widgets.CustomerOZ.InterPluginHandlers.Models;
using Fendalia.Plugin.Widgets.CustomerOZ.Services.Interfaces;
using System.Text.Json;

namespace Fendalia.Plugin.Widgets.CustomerOZ.InterPluginHandlers.Implementations;

public class CustomerOzPublicHubHandler
{
    private readonly ICustomerOzSynchronizationService _customerOzSynchronizationService;

    public CustomerOzPublicHubHandler(
        ICustomerOzSynchronizationService customerOzSynchronizationService)
    {
        _customerOzSynchronizationService = customerOzSynchronizationService;
    }

    public async Task<string> HandleSyncResolvedMappingsAsync(int entityId, string data, IServiceProvider serviceProvider)
    {
        // Malformed JSON makes Deserialize throw, so that case does not reach the failure response
        // below.
        var request = JsonSerializer.Deserialize<SalesRepresentativeCustomerMappingBulkRequest>(data);

        if (request?.Items == null)
        {
            return JsonSerializer.Serialize(new CustomerOzHubResponse { Success = false, Provider= "CustomerOZ", ErrorMessage = "Invalid resolved mappings sync request payload." });
        }

        var response = await _customerOzSynchronizationService
            .SyncResolvedMappingsAsync(request.Items);

        return JsonSerializer.Serialize(response);
    }
}
