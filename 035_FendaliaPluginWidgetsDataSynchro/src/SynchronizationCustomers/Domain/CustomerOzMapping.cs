/*
 * Entity row pairing two integer IDs: OzCustomerID and CustomerID.
 */
using Nop.Core;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCustomers.Domain
{
    public class CustomerOzMapping : BaseEntity
    {
        public int OzCustomerID { get; set; }
        public int CustomerID { get; set; }
    }
}
