/*
 * Rebuilds the table that links each OZ customer to the customers assigned to it. MapCustomersToOz
 * loads every CustomerExtender into a dictionary keyed by ERP ID. It pairs each OZ DTO with the
 * customer DTOs whose OzPrirazeni equals the OZ's OzIdentifikace and resolves both sides to
 * NOPCCustomerID values. It then truncates the mapping table and inserts the new rows. Progress
 * and failures go to the caller's StringBuilder rather than being thrown.
 */
using Fendalia.Plugin.Misc.S5SynchroCustomer.Domain;
using Fendalia.Plugin.Misc.S5SynchroCustomer.DTOs;
using Nop.Data;
using System.Text;

namespace Fendalia.Plugin.Misc.S5SynchroCustomer.Services.Helpers;

public sealed class CustomerOzMapper
{
    private readonly IRepository<CustomerOzMapping> _customerOzMappingRepository;
    private readonly IRepository<CustomerExtender> _customerExtenderRepository;
    
    public CustomerOzMapper(IRepository<CustomerOzMapping> customerOzMappingRepository,
        IRepository<CustomerExtender> customerExtenderRepository)
    {
        _customerOzMappingRepository = customerOzMappingRepository;
        _customerExtenderRepository = customerExtenderRepository;
    }

    /// <summary>
    /// Rebuilds all OZ links from scratch. The table is emptied only once the new links are built,
    /// so a failing build leaves the old mappings in place.
    /// </summary>
    public async Task MapCustomersToOz(IEnumerable<CustomerDTO> customerDTOs, StringBuilder logBuilder)
    {
        if (customerDTOs == null || !customerDTOs.Any())
        {
            logBuilder.AppendLine("CustomerDTOs list is empty, skipping OZ mapping.");
            return;
        }

        try
        {
            // ToDictionary throws on a duplicate ERP ID. That aborts the whole mapping before the
            // table is emptied.
            var idToNopDict = (await _customerExtenderRepository.Table
                .Select(c => new { c.ExternalERPID, c.NOPCCustomerID, c.IsOZ })
                .ToListAsync())
                .Where(c => !string.IsNullOrEmpty(c.ExternalERPID))
                .ToDictionary(c => c.ExternalERPID, c => c);

            // A DTO counts as an OZ only if IsOZ is set and OzIdentifikace is non-empty. A plain
            // customer needs a non-empty OzPrirazeni, so customers without one get no mapping.
            var ozDataList = customerDTOs.Where(c => c.IsOZ && !string.IsNullOrEmpty(c.OzIdentifikace)).ToList();
            var customerDataList = customerDTOs.Where(c => !c.IsOZ && !string.IsNullOrEmpty(c.OzPrirazeni)).ToList();

            var mappingList = new List<CustomerOzMapping>();

            foreach (var oz in ozDataList)
            {
                // Example: an OZ with OzIdentifikace "7" collects every non-OZ DTO whose
                // OzPrirazeni is exactly "7". This string match is case-sensitive.
                var assignedCustomers = customerDataList.Where(c => c.OzPrirazeni == oz.OzIdentifikace).ToList();

                // The key is the ID's ToString form, compared with the dictionary's default
                // ordinal comparer. The extender's ExternalERPID must match that text exactly.
                if (!oz.ID.HasValue || !idToNopDict.TryGetValue(oz.ID.ToString(), out var ozMapping))
                {
                    logBuilder.AppendLine($"Skipping OZ '{oz.Name}' - no matching CustomerExtender found.");
                    continue;
                }

                foreach (var customer in assignedCustomers)
                {
                    if (!customer.ID.HasValue || !idToNopDict.TryGetValue(customer.ID.ToString(), out var customerMapping))
                    {
                        logBuilder.AppendLine($"Skipping Customer '{customer.Name}' - no matching CustomerExtender found.");
                        continue;
                    }

                    var mapping = new CustomerOzMapping
                    {
                        OzCustomerID = ozMapping.NOPCCustomerID,
                        CustomerID = customerMapping.NOPCCustomerID
                    };

                    mappingList.Add(mapping);
                }
            }

            // Existing rows are removed only after every mapping is built. Passing resetIdentity
            // false keeps the identity counter running.
            await _customerOzMappingRepository.TruncateAsync(resetIdentity: false);

            if (mappingList.Any())
            {
                await _customerOzMappingRepository.InsertAsync(mappingList);
                logBuilder.AppendLine($"Inserted {mappingList.Count} new OZ mappings.");
            }
            else
            {
                logBuilder.AppendLine("No OZ mappings created.");
            }
        }
        catch (Exception ex)
        {
            // Only the stack trace is logged, not the exception message, and the exception is not
            // rethrown.
            logBuilder.AppendLine($"ERROR during OZ mapping: {ex.StackTrace}");
        }
    }
}
