/*
 * Payload of a bulk mapping sync: each item pairs an owner CustomerId with a TargetCustomerId, and
 * Items starts as an empty list.
 */
namespace Fendalia.Plugin.Widgets.CustomerOZ.InterPluginHandlers.Models;

public class SalesRepresentativeCustomerMappingBulkRequest
{
    public List<SalesRepresentativeCustomerMappingRequest> Items { get; set; } = new();
}

public class SalesRepresentativeCustomerMappingRequest
{
    public int CustomerId { get; set; }
    public int TargetCustomerId { get; set; }
}
