using Nop.Core;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCustomers.Core.Domain
{
    /// <summary>
    /// Stored link between an OZ customer and an associated customer, both identified by integer
    /// IDs.
    /// </summary>
    public class CustomerOzMapping : BaseEntity
    {
        /// <summary>
        /// Gets or sets the OZ customer ID
        /// </summary>
        public int OzCustomerID { get; set; }

        /// <summary>
        /// Gets or sets the associated customer ID
        /// </summary>
        public int CustomerID { get; set; }
    }
}
