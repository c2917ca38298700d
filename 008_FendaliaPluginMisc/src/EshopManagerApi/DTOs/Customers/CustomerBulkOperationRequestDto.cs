/*
 * Bulk request naming the customers and the target ids to apply to them. Both lists start empty
 * rather than null.
 */
using System.Collections.Generic;

namespace Fendalia.Plugin.Misc.EshopManagerApi.DTOs.Customers;

public class CustomerBulkOperationRequestDto
{
    public List<int> CustomerIds { get; set; } = new();
    public List<int> TargetIds { get; set; } = new();
}
