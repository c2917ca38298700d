/*
 * Entity that pairs an ExternalID with NOPCProductID and is stored under a custom table name.
 */
using Nop.Core;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationProducts.Core.Domain;

public class ProductExtender : BaseEntity
{
    public string? ExternalID { get; set; }
    public int NOPCProductID { get; set; }
}
