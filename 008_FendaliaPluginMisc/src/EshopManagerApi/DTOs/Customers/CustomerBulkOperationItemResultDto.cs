/*
 * Result of a bulk operation for one customer, with the number of records it changed.
 */
using Fendalia.Plugin.Misc.EshopManager.Api.DTOs.Shared;

namespace Fendalia.Plugin.Misc.EshopManagerApi.DTOs.Customers;

public class CustomerBulkOperationItemResultDto : ResultModel
{
    public int CustomerId { get; set; }
    public int AffectedCount { get; set; }
}
