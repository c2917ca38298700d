namespace Fendalia.Nop.Shipping.Core.Enums
{
    /// <summary>
    /// Universal carrier shipment status shared by Fendalia shipping plugins.
    /// </summary>
    public enum PickupStatus
    {
        /// <summary>
        /// The numeric values are fixed explicitly, so they can be stored as integers. Reordering
        /// or renumbering them would change the meaning of existing records.
        /// </summary>
        Created = 0,
        LinkedToNopOrder = 1,
        OrderCreatedByCarrier = 2,
        PackageSentToCarrier = 3,
        AcceptedByCarrier = 4,
        BeingDelivered = 5,
        InPickupPoint = 6,
        PickedUpByCustomer = 7,
        Delivered = 8,
        Unknown = 9,

        // The names the Geis plugin uses for the states above.
        None = Created,
        OnDelivery = BeingDelivered,
        Pickup = InPickupPoint,
        ReadyToPickup = InPickupPoint,

        // States only the Geis plugin records.
        PendingExport = 10,
        Error = 11,
        Canceled = 12,
        New = 13,
        Declared = 14,
        Shipped = 15
    }
}
