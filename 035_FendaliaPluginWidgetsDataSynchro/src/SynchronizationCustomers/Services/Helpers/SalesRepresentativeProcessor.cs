/*
 * Turns OZ mapping DTOs, which are pairs of external customer IDs, into pairs of nopCommerce
 * customer IDs using CustomerExtender rows. It then sends all resolved pairs in one bulk call
 * through ICustomerOzHubClient. Every outcome is appended to the caller's logBuilder, and the
 * builder's full text is returned. Failures are caught and logged rather than thrown to the
 * caller.
 */
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCustomers.Api.DTOs;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCustomers.Core.Domain;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCustomers.InterPluginHandlers.Interfaces;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCustomers.InterPluginHandlers.Models;
using Nop.Core.Caching;
using Nop.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCustomers.Services.Helpers;

internal class SalesRepresentativeProcessor
{
    private readonly IRepository<CustomerExtender> _customerExtenderRepository;
    private readonly ICustomerOzHubClient _customerOzHubClient;

    public SalesRepresentativeProcessor(
        IRepository<CustomerExtender> customerExtenderRepository,
        ICustomerOzHubClient customerOzHubClient)
    {
        _customerExtenderRepository = customerExtenderRepository;
        _customerOzHubClient = customerOzHubClient;
    }

    public async Task<string> ProcessSalesRepresentatives(IEnumerable<OZMappingDTO> ozMappingDTOs, StringBuilder logBuilder)
    {
        // Null or empty input ends the call before the database or the hub is touched.
        if (ozMappingDTOs is null || !ozMappingDTOs.Any())
        {
            logBuilder.AppendLine("OZ Mapping list is empty, skipping OZ mapping.");
            return logBuilder.ToString();
        }

        try
        {
            Dictionary<string, CustomerExtender> extenderByExternalId;

            try
            {
                // Loads every extender with a non-empty ExternalID. DistinctBy keeps the first row
                // per ExternalID, so ToDictionary cannot fail on duplicate keys. The dictionary's
                // default comparer matches IDs case-sensitively.
                extenderByExternalId = _customerExtenderRepository.Table
                    .Where(c => !string.IsNullOrEmpty(c.ExternalID))
                    .ToList()
                    .DistinctBy(cex => cex.ExternalID)
                    .ToDictionary(c => c.ExternalID, c => c);
            }
            catch (Exception ex)
            {
                // If the lookup cannot be built, the method stops without contacting the hub.
                logBuilder.AppendLine($"{nameof(ProcessSalesRepresentatives)} - ERROR while creating lookups: {ex.Message}");
                return logBuilder.ToString();
            }

            var mappings = new List<SalesRepresentativeCustomerMappingRequest>();

            // Ordering and grouping affect only the order of the requests. For example, pairs
            // (B,x), (A,y), (A,z) are sent as A-y, A-z, B-x.
            var orderedOzMappings = ozMappingDTOs
                .OrderBy(x => x.CustomerOZID);

            foreach (var groupByCustomerExtender in orderedOzMappings.GroupBy(x => x.CustomerOZID))
            {

                foreach (var ozMapping in groupByCustomerExtender)
                {
                    // Entries with a null or blank ID are skipped here, after ordering and
                    // grouping have already handled them as keys.
                    if (string.IsNullOrWhiteSpace(ozMapping.CustomerOZID) || string.IsNullOrWhiteSpace(ozMapping.AssignedCustomerID))
                    {
                        logBuilder.AppendLine("Skipped OZ mapping because CustomerOZID or AssignedCustomerID is empty.");
                        continue;
                    }

                    // A pair is sent only when both external IDs resolve. Duplicate pairs are not
                    // merged, so they are sent twice.
                    if (extenderByExternalId.TryGetValue(ozMapping.CustomerOZID, out var customerOZExtender) &&
                        extenderByExternalId.TryGetValue(ozMapping.AssignedCustomerID, out var customerAssignedExtender))
                    {
                        mappings.Add(new SalesRepresentativeCustomerMappingRequest
                        {
                            CustomerId = customerOZExtender.NOPCCustomerID,
                            TargetCustomerId = customerAssignedExtender.NOPCCustomerID
                        });

                        continue;
                    }

                    logBuilder.AppendLine($"OZ '{ozMapping.CustomerOZID}' - not matched '{ozMapping.AssignedCustomerID}' in NC DB.");
                }
            }

            // The hub is not called when nothing has been resolved.
            if (!mappings.Any())
            {
                logBuilder.AppendLine("No OZ mappings created.");
                return logBuilder.ToString();
            }

            var response = await _customerOzHubClient.SyncResolvedMappingsAsync(mappings);

            // Checked separately so that the error-message line below never reads from a null
            // response.
            if (response is null)
            {
                logBuilder.AppendLine("Failed to synchronize OZ mappings via hub. Response was null.");
                return logBuilder.ToString();
            }

            if (!response.Success)
            {
                logBuilder.AppendLine($"Failed to synchronize OZ mappings via hub. Error: {response.ErrorMessage ?? "Unknown error"}");
                return logBuilder.ToString();
            }

            logBuilder.AppendLine($"Synchronized {mappings.Count} OZ mappings via CustomerOZ hub.");
        }
        catch (Exception ex)
        {
            // This catch also covers exceptions thrown by the hub dispatch, which the client does
            // not catch.
            logBuilder.AppendLine($"ERROR during OZ mapping: {ex.Message}, {ex.StackTrace}");
        }

        return logBuilder.ToString();
    }
}
