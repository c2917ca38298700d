/*
 * Pairs the nopCommerce customer ID of an OZ customer with its assigned customer's ID.
 */
namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCustomers.InterPluginHandlers.Models
{
    public class SalesRepresentativeCustomerMappingRequest
    {
        public int CustomerId { get; set; }
        public int TargetCustomerId { get; set; }
    }
}
