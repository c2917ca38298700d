/*
 * Turns an option's per-zone price into a nullable lookup: a positive price is returned, while
 * zero, a negative value or a zone outside Z1–Z4 gives null, e.g. Zone3Price 0 makes Z3
 * unavailable.
 */
using Fendalia.Plugin.Shipping.Geis.Domain;
using Fendalia.Plugin.Shipping.Geis.Models.Enums;

namespace Fendalia.Plugin.Shipping.Geis.Helpers;

public static class GeisOptionPricingExtensions
{
    // Zónová cena > 0 = zóna pokrytá; 0 nebo chybějící = zóna nepokrytá → normální nedostupnost.
    public static decimal? PriceForZone(this GeisShippingOption opt, GeisZone zone) => zone switch
    {
        GeisZone.Z1 => opt.Zone1Price > 0 ? opt.Zone1Price : null,
        GeisZone.Z2 => opt.Zone2Price > 0 ? opt.Zone2Price : null,
        GeisZone.Z3 => opt.Zone3Price > 0 ? opt.Zone3Price : null,
        GeisZone.Z4 => opt.Zone4Price > 0 ? opt.Zone4Price : null,
        _ => null
    };
}
