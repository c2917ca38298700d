/*
 * Bulk response holding one result item per customer.
 */
using System.Collections.Generic;

namespace Fendalia.Plugin.Misc.EshopManagerApi.DTOs.Customers;

public class CustomerBulkOperationResponseDto
{
    public List<CustomerBulkOperationItemResultDto> Items { get; set; } = new();
}
