/*
 * Shipping option with one price per Geis zone; a non-positive price leaves that zone unserved.
 */
using Fendalia.Nop.Shipping.Core.Domain;

namespace Fendalia.Plugin.Shipping.Geis.Domain;

public class GeisShippingOption : BaseShippingOption
{
    public decimal Zone1Price { get; set; } 
    public decimal Zone2Price { get; set; } 
    public decimal Zone3Price { get; set; } 
    public decimal Zone4Price { get; set; } 
}
