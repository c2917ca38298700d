namespace Fendalia.Plugin.Shipping.DPD.Core.Enums;

/// <summary>
/// Represents the status of a DPD pickup point.
/// </summary>
public enum PickupPointStatus
{
    /// <summary>
    /// Values are stored as integers, so existing numbers must not be changed or reused.
    /// </summary>
    Created = 0,                // Record created in nop after customer selects DPD parcel shop
    LinkedToNopOrder = 1,       // Order successfully processed, shipment created
    OrderCreatedByDPD = 2,      // Pickup order successfully created in DPD
    /// <summary>
    /// Numeric order does not strictly follow the parcel's physical progress, so compare statuses
    /// by value, not with greater-than or less-than.
    /// </summary>
    PackageSentToDPD = 3,       // DPD accepted a status (event) stating that the parcel had been delivered to the destination at the destination depot
    AcceptedByDPD = 4,          // DPD process order from local depot for dispatch in DPD and Routing
    BeingDelivered = 5,         // The parcel is being delivered
    InPickupPoint = 6,          // The parcel has been delivered to the destination in the pickup point
    PickedUpByCustomer = 7,     // The parcel has been collected by the customer
    /// <summary>
    /// Same meaning as OrderCreatedByDPD; code that checks for a created pickup order has to accept
    /// both values.
    /// </summary>
    PickupOrderCreated = 8      // Pickup order successfully created in DPD (same as OrderCreatedByDPD for clarity)
}
