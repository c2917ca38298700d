/*
 * Links a nopCommerce product ID to an external identifier held as a string.
 */
using Nop.Core;

namespace Fendalia.Plugin.Misc.S5SynchroProduct.Domain;

public class ProductExtender : BaseEntity
{
    public string ExternalERPID { get; set; }
    public int NOPCProductID { get; set; }
}
