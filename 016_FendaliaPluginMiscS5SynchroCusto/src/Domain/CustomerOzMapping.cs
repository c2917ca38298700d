/*
 * Entity pairing two customer ids; CustomerID cascades from Customer.
 */
using Nop.Core;

namespace Fendalia.Plugin.Misc.S5SynchroCustomer.Domain;

public class CustomerOzMapping : BaseEntity
{
    public int OzCustomerID { get; set; }
    public int CustomerID { get; set; }
}
