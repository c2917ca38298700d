/*
 * Plain data holder with two settable boolean flags, both false by default.
 */
using Nop.Web.Areas.Admin.Models.Shipping;

namespace Fendalia.Plugin.Shipping.PPL.Presentation.Models;

public class PplOptionTypeInfo
{
    public bool Pickup { get; set; }
    
    public bool AllowBoxDelivery { get; set; }
}
