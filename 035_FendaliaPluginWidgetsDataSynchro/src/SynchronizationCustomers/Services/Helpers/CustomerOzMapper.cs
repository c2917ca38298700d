/*
 * Turns OZ assignment records into sales-rep mapping requests and sends them to the OZ hub,
 * reporting each outcome by appending lines to the caller's log builder. MapCustomersToOz loads
 * customer extenders into two in-memory lookups keyed by external ID, one for OZ customers and one
 * for the rest. It then uses these to resolve each assignment's OZ ID and assigned ID to NOP
 * customer IDs, and sends the whole resolved batch in one hub call. Blank or unmatched assignments
 * are logged and left out of the batch.
 */
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCustomers.Api.DTOs;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCustomers.Core.Domain;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCustomers.InterPluginHandlers.Interfaces;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCustomers.InterPluginHandlers.Models;
using Nop.Data;
using System.Text;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCustomers.Services.Helpers
{
    /// <summary>
    /// Handles mapping OZ customers to sales reps
    /// </summary>
    public sealed class CustomerOzMapper
    {
        private readonly IRepository<CustomerExtender> _customerExtenderRepository;
        private readonly ICustomerOzHubClient _customerOzHubClient;

        public CustomerOzMapper(
            IRepository<CustomerExtender> customerExtenderRepository,
            ICustomerOzHubClient customerOzHubClient
        )
        {
            _customerExtenderRepository = customerExtenderRepository;
            _customerOzHubClient = customerOzHubClient;
        }

        /// <summary>
        /// Maps customers from OZ mapping format to NOP customer IDs
        /// </summary>
        public async Task MapCustomersToOz(IEnumerable<OZMappingDTO> ozMappingDTOs, StringBuilder logBuilder)
        {
            // A null or empty list ends the method here, without touching the database or the hub.
            if (ozMappingDTOs == null || !ozMappingDTOs.Any())
            {
                logBuilder.AppendLine("OZ Mapping list is empty, skipping OZ mapping.");
                return;
            }

            try
            {
                Dictionary<string, CustomerExtender> ozLookup;
                Dictionary<string, CustomerExtender> ncLookup;
                // ToDictionary throws when two extenders in the same IsOZ group share an
                // ExternalID, so the inner catch logs the error and returns before any assignment
                // is processed.
                try
                {
                    ozLookup = _customerExtenderRepository
                        .Table.Where(c => !string.IsNullOrEmpty(c.ExternalID) && c.IsOZ)
                        .ToDictionary(c => c.ExternalID, c => c);

                    // Assigned IDs are resolved only against non-OZ customers, and keys match
                    // ordinally with case sensitivity, so 'A1' and 'a1' are different IDs.
                    ncLookup = _customerExtenderRepository
                        .Table.Where(c => !string.IsNullOrEmpty(c.ExternalID) && !c.IsOZ)
                        .ToDictionary(c => c.ExternalID, c => c);
                }
                catch (Exception ex)
                {
                    logBuilder.AppendLine(
                        $"{nameof(MapCustomersToOz)} - ERROR while creating lookups: {ex.Message}"
                    );
                    return;
                }

                var mappings = new List<SalesRepresentativeCustomerMappingRequest>();

                // Grouping by OZ ID after sorting changes only the iteration order: every
                // assignment in every group is still handled one by one, so requests follow
                // ascending OZ ID.
                foreach (var ozMapping in ozMappingDTOs.OrderBy(x => x.CustomerOZID).GroupBy(x => x.CustomerOZID))
                {
                    foreach (var assignment in ozMapping)
                    {
                        // This check runs before the lookups because TryGetValue throws on a null
                        // key.
                        if (string.IsNullOrWhiteSpace(assignment.CustomerOZID) ||
                            string.IsNullOrWhiteSpace(assignment.AssignedCustomerID))
                        {
                            logBuilder.AppendLine(
                                "Skipped OZ mapping because CustomerOZID or AssignedCustomerID is empty."
                            );
                            continue;
                        }

                        // Both IDs must resolve. For example, if OZ '100' is found but '200' is
                        // missing from the non-OZ lookup, no request is added and one 'not
                        // matched' line is logged.
                        if (ozLookup.TryGetValue(assignment.CustomerOZID, out var ozCustomer)
                            && ncLookup.TryGetValue(assignment.AssignedCustomerID, out var assignedCustomer))
                        {
                            mappings.Add(
                                new SalesRepresentativeCustomerMappingRequest
                                {
                                    CustomerId = ozCustomer.NOPCCustomerID,
                                    TargetCustomerId = assignedCustomer.NOPCCustomerID
                                }
                            );
                        }
                        else
                        {
                            logBuilder.AppendLine(
                                $"OZ '{assignment.CustomerOZID}' - not matched '{assignment.AssignedCustomerID}' in NC DB."
                            );
                        }
                    }
                }

                if (!mappings.Any())
                {
                    logBuilder.AppendLine("No OZ mappings created.");
                    return;
                }

                // All resolved pairs go in one call, so a failure covers the whole batch, and
                // nothing is retried here.
                var syncResult = await _customerOzHubClient.SyncResolvedMappingsAsync(mappings);

                if (syncResult == null)
                {
                    logBuilder.AppendLine("Failed to synchronize OZ mappings via hub. Response was null.");
                    return;
                }

                if (!syncResult.Success)
                {
                    logBuilder.AppendLine(
                        $"Failed to synchronize OZ mappings via hub. Error: {syncResult.ErrorMessage ?? "Unknown error"}"
                    );
                    return;
                }

                // The logged count is the number of requests sent, not a number confirmed by the
                // hub.
                logBuilder.AppendLine(
                    $"Synchronized {mappings.Count} OZ mappings via CustomerOZ hub."
                );
            }
            catch (Exception ex)
            {
                // Catches failures from the loop or the hub call and logs the message and stack
                // trace instead of rethrowing.
                logBuilder.AppendLine($"ERROR during OZ mapping: {ex.Message}, {ex.StackTrace}");
            }
        }
    }
}
