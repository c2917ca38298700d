/*
 * Translates a shipment's tracking data into one PickupPointStatus value. A fixed table of
 * event-code strings is checked first. Only when the last event code is absent or not in the table
 * does Map fall back to a switch over the shipment state name. The class holds no state besides
 * that read-only table, so calls can come in any order.
 */
using Fendalia.Plugin.Shipping.PPL.Core.Enums;

namespace Fendalia.Plugin.Shipping.PPL.Services.Helpers;

/// <summary>
/// Maps PPL shipment states and event codes to PickupPointStatus.
/// </summary>
public static class ShipmentStatusMapper
{
    /// <summary>
    /// Keys are matched as exact strings with the default case-sensitive comparer. A code with
    /// surrounding spaces or extra leading zeros misses the table, and the state name decides
    /// instead. Many codes share one status, but each key may appear only once: the collection
    /// initializer calls Add, so a repeated key throws when the class is first used.
    /// </summary>
    private static readonly Dictionary<string, PickupPointStatus> EventCodeMap = new()
    {
        // Accepted by PPL
        { "236", PickupPointStatus.AcceptedByPPL },
        { "281", PickupPointStatus.AcceptedByPPL },
        { "150", PickupPointStatus.AcceptedByPPL },
        { "151", PickupPointStatus.AcceptedByPPL },
        { "170", PickupPointStatus.AcceptedByPPL },
        { "710", PickupPointStatus.AcceptedByPPL },
        { "900", PickupPointStatus.AcceptedByPPL },

        // Being delivered
        { "282", PickupPointStatus.BeingDelivered },
        { "500", PickupPointStatus.BeingDelivered },
        { "1400", PickupPointStatus.BeingDelivered },

        // In pickup point
        { "343", PickupPointStatus.InPickupPoint },
        { "235", PickupPointStatus.InPickupPoint },
        { "461", PickupPointStatus.InPickupPoint },

        // Picked up by customer
        { "450", PickupPointStatus.PickedUpByCustomer },
        { "451", PickupPointStatus.PickedUpByCustomer },
        { "452", PickupPointStatus.PickedUpByCustomer },
        { "453", PickupPointStatus.PickedUpByCustomer },
        { "992", PickupPointStatus.PickedUpByCustomer},

        // Returned to sender
        { "718", PickupPointStatus.ReturnedToSender },
        { "734", PickupPointStatus.ReturnedToSender },

        { "999", PickupPointStatus.CancelledBySender },

        { "927", PickupPointStatus.DeliveryDelayed },
        { "929", PickupPointStatus.DeliveryDelayed },

        { "336", PickupPointStatus.DeliveryFailed },
        { "454", PickupPointStatus.DeliveryFailed },
        { "455", PickupPointStatus.DeliveryFailed },
        { "456", PickupPointStatus.DeliveryFailed },
        { "457", PickupPointStatus.DeliveryFailed },
        { "458", PickupPointStatus.DeliveryFailed },
        { "459", PickupPointStatus.DeliveryFailed },
        { "463", PickupPointStatus.DeliveryFailed },
        { "464", PickupPointStatus.DeliveryFailed },
        { "465", PickupPointStatus.DeliveryFailed },
        { "466", PickupPointStatus.DeliveryFailed },
        { "467", PickupPointStatus.DeliveryFailed },
        { "468", PickupPointStatus.DeliveryFailed },
        { "469", PickupPointStatus.DeliveryFailed },
        { "471", PickupPointStatus.DeliveryFailed },
        { "472", PickupPointStatus.DeliveryFailed },
        { "476", PickupPointStatus.DeliveryFailed },
        { "993", PickupPointStatus.DeliveryFailed },
        { "997", PickupPointStatus.DeliveryFailed },
    };

    public static PickupPointStatus Map(string? shipmentState, string? lastEventCode = null)
    {
        // A known event code wins over the state. Map("Delivered", "718") returns
        // ReturnedToSender, while Map("Delivered", "123") finds no entry and goes on to the
        // switch, giving PickedUpByCustomer.
        if (!string.IsNullOrEmpty(lastEventCode) && EventCodeMap.TryGetValue(lastEventCode, out var statusFromCode))
        {
            return statusFromCode;
        }

        // State names are compared exactly. A null, empty or unlisted state falls to the last arm
        // and yields AcceptedByPPL, so the method always returns a status. The state "Canceled"
        // maps to ReturnedToSender; CancelledBySender comes only from event code 999.
        return shipmentState switch
        {
            "PickedUpFromSender" => PickupPointStatus.AcceptedByPPL,
            "Active" => PickupPointStatus.BeingDelivered,
            "OutForDelivery" => PickupPointStatus.BeingDelivered,
            "DeliveredToPickupPoint" => PickupPointStatus.InPickupPoint,
            "Delivered" => PickupPointStatus.PickedUpByCustomer,
            "CodPaidDate" => PickupPointStatus.PickedUpByCustomer,
            "Undelivered" or "NotDelivered" => PickupPointStatus.DeliveryFailed,
            "BackToSender" or "Canceled" or "Rejected" => PickupPointStatus.ReturnedToSender,
            _ => PickupPointStatus.AcceptedByPPL
        };
    }
}
