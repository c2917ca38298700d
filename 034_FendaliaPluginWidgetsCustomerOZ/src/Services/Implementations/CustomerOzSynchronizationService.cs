/*
 * Replaces the stored sales representatives and their customer links with the set derived from the
 * incoming OZ mapping items. Items are filtered and deduplicated, representatives missing from the
 * input are deleted, new ones are inserted, then every mapping is wiped and re-inserted. Any
 * exception is caught and returned as a failed response rather than thrown.
 */
using Fendalia.Plugin.Widgets.CustomerOZ.Core.Domain;
using Fendalia.Plugin.Widgets.CustomerOZ.InterPluginHandlers.Models;
using Fendalia.Plugin.Widgets.CustomerOZ.Services.Interfaces;

namespace Fendalia.Plugin.Widgets.CustomerOZ.Services.Implementations;

/// <summary>
/// Synchronizes resolved OZ mappings into sales representatives and their customer links.
/// </summary>
public class CustomerOzSynchronizationService : ICustomerOzSynchronizationService
{
    /// <summary>
    /// Tags both the success and the failure response.
    /// </summary>
    private const string ProviderName = "CustomerOZ";

    private readonly ISalesRepresentativeService _salesRepresentativeService;
    private readonly ISalesRepresentativeCustomerMappingService _mappingService;

    public CustomerOzSynchronizationService(
        ISalesRepresentativeService salesRepresentativeService,
        ISalesRepresentativeCustomerMappingService mappingService)
    {
        _salesRepresentativeService = salesRepresentativeService;
        _mappingService = mappingService;
    }

    public async Task<CustomerOzHubResponse> SyncResolvedMappingsAsync(IList<SalesRepresentativeCustomerMappingRequest> items)
    {
        try
        {
            // A null list is treated as empty, which deletes every representative and every
            // mapping.
            items ??= [];

            // Drops pairs with a non-positive id and collapses duplicates, e.g.
            // (5,9),(5,9),(5,12),(0,3) becomes (5,9),(5,12).
            var validItems = items
                .Where(x => x.CustomerId > 0 && x.TargetCustomerId > 0)
                .GroupBy(x => new { x.CustomerId, x.TargetCustomerId })
                .Select(g => new SalesRepresentativeCustomerMappingRequest
                {
                    CustomerId = g.Key.CustomerId,
                    TargetCustomerId = g.Key.TargetCustomerId
                })
                .ToList();

            // From the example above, this gives [5]: each distinct representative customer id
            // that should exist.
            var ozCustomerIds = validItems
                .Select(x => x.CustomerId)
                .Distinct()
                .ToList();

            var existingSalesRepresentatives = await _salesRepresentativeService.GetAllAsync();

            foreach (var salesRepresentative in existingSalesRepresentatives.Where(x => !ozCustomerIds.Contains(x.CustomerId)).ToList())
                await _salesRepresentativeService.DeleteAsync(salesRepresentative);

            // Built from the list fetched before the deletions, but deleted ids are never in
            // ozCustomerIds, so the insert check below is unaffected.
            var existingOzCustomerIds = existingSalesRepresentatives
                .Select(x => x.CustomerId)
                .ToHashSet();

            foreach (var ozCustomerId in ozCustomerIds.Where(x => !existingOzCustomerIds.Contains(x)))
            {
                await _salesRepresentativeService.InsertAsync(new SalesRepresentative
                {
                    CustomerId = ozCustomerId
                });
            }

            // Mappings are truncated and rebuilt rather than diffed, so existing mapping ids are
            // not kept.
            await _mappingService.DeleteAllAsync();

            if (validItems.Any())
            {
                var mappings = validItems
                    .Select(x => new SalesRepresentativeCustomerMapping
                    {
                        CustomerId = x.CustomerId,
                        TargetCustomerId = x.TargetCustomerId
                    })
                    .ToList();

                await _mappingService.InsertAsync(mappings);
            }

            return new CustomerOzHubResponse
            {
                Success = true,
                Provider = ProviderName
            };
        }
        catch (Exception ex)
        {
            // The exception text is appended to the message so the caller sees the cause.
            return new CustomerOzHubResponse
            {
                Success = false,
                Provider = ProviderName,
                ErrorMessage = $"Failed to synchronize CustomerOZ data. {ex.Message}"
            };
        }
    }
}
