/*
 * Chooses the PPL product code for a shipment from three inputs: whether it goes to a pickup
 * point, whether it uses cash on delivery, and whether sender and recipient countries differ.
 * Different countries select the PPL_CB_* codes.
 */
using Fendalia.Plugin.Shipping.PPL.Core.Enums;

namespace Fendalia.Plugin.Shipping.PPL.Services.Helpers;

public static class PPLProductTypeHelper
{
    /// <summary>
    /// Null becomes empty, and case and surrounding spaces are removed, so " cz" and "CZ" compare
    /// equal.
    /// </summary>
    private static string NormalizeIso2(string? iso2)
        => (iso2 ?? "").Trim().ToUpperInvariant();

    public static string ResolveProductCode(
        bool isPickupPoint,
        bool useCashOnDelivery,
        string? senderIso2,
        string? recipientIso2)
    {
        var s = NormalizeIso2(senderIso2);
        var r = NormalizeIso2(recipientIso2);

        // With either country unknown, the shipment is treated as domestic and gets the same codes
        // as the domestic branches at the end.
        if (string.IsNullOrEmpty(s) || string.IsNullOrEmpty(r))
        {
            return (isPickupPoint
                    ? (useCashOnDelivery ? PPLProduct.PPL_PARCELSHOP_COD : PPLProduct.PPL_PARCELSHOP)
                    : (useCashOnDelivery ? PPLProduct.PPL_CONNECT_COD : PPLProduct.PPL_CONNECT))
                .ToString();
        }

        // For example, sender CZ and recipient SK with a pickup point and no cash on delivery give
        // PPL_CB_PARCELSHOP.
        var isCrossBorder = !string.Equals(s, r, StringComparison.OrdinalIgnoreCase);

        if (isCrossBorder)
        {
            if (isPickupPoint)
                return (useCashOnDelivery ? PPLProduct.PPL_CB_PARCELSHOP_COD : PPLProduct.PPL_CB_PARCELSHOP)
                    .ToString();

            return (useCashOnDelivery ? PPLProduct.PPL_CB_CONNECT_COD : PPLProduct.PPL_CB_CONNECT)
                .ToString();
        }

        // Domestic + pickup point
        if (isPickupPoint)
            return (useCashOnDelivery ? PPLProduct.PPL_PARCELSHOP_COD : PPLProduct.PPL_PARCELSHOP)
                .ToString();

        return (useCashOnDelivery ? PPLProduct.PPL_CONNECT_COD : PPLProduct.PPL_CONNECT)
            .ToString();
    }
}
