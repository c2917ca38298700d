/*
 * Entity row linking ExternalID and Code to the integer NOPCCustomerID, with optional
 * ExternalParentID and ICO and a non-null IsOZ flag.
 */
using Nop.Core;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCustomers.Domain
{
    public class CustomerExtender : BaseEntity
    {
        public string Code { get; set; } = null!;
        public string ExternalID { get; set; } = null!;
        public int NOPCCustomerID { get; set; }
        public string? ExternalParentID { get; set; }
        public string? ICO { get; set; }
        public bool IsOZ { get; set; }
    }
}
