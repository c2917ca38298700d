/*
 * Entity pairing a store customer id with external ERP identifiers and flags.
 */
using Nop.Core;

namespace Fendalia.Plugin.Misc.S5SynchroCustomer.Domain;

public class CustomerExtender : BaseEntity
{
    public string Code { get; set; }
    public string ExternalERPID { get; set; }
    public int NOPCCustomerID { get; set; }
    public string ExternalERPParentID { get; set; }
    public string ICO { get; set; }
    public bool IsOZ { get; set; }
}
