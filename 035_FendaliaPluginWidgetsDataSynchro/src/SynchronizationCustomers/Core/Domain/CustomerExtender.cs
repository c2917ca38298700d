/*
 * Entity that links a nopCommerce customer, by NOPCCustomerID, to its external record and its
 * ExternalID, parent ID, Code and ICO.
 */
using Nop.Core;
using Nop.Core.Configuration;
using Nop.Core.Domain.Customers;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCustomers.Core.Domain;

public class CustomerExtender : BaseEntity
{
    public string Code { get; set; }
    public string ExternalID { get; set; }
    public int NOPCCustomerID { get; set; }
    public string ExternalParentID { get; set; }
    public string ICO { get; set; }
}
