/*
 * Links an external identifier string to the integer product id held in NOPCProductID.
 */
using Nop.Core;
using Nop.Data.Mapping;
using Nop.Core.Domain.Catalog;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationProducts.Domain
{
    public class ProductExtender : BaseEntity
    {
        public string ExternalID { get; set; }
        public int NOPCProductID { get; set; }
    }
}
