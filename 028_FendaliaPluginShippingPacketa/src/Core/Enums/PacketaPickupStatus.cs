/*
 * Shipment states in two numeric ranges: 0 to 4 for the plugin's own steps, such as linking to an
 * order and sending data, then 101 to 125, plus Unknown at 199.
 */
namespace Fendalia.Plugin.Shipping.Packeta.Core.Enums;

public enum PacketaPickupStatus
{
    Created = 0,
    LinkedToNopOrder = 1,
    DataSentToPacketa = 2,
    PickupOrderCreated = 3,
    UnableToCollect = 4,

    /// <summary>
    /// Values 108 and 113 are skipped, so these codes are not one contiguous run.
    /// </summary>
    ReceivedData = 101,
    Arrived = 102,
    PreparedForDeparture = 103,
    Departed = 104,
    ReadyForPickup = 105,

    HandedToCarrier = 106,
    PickedUpByCustomer = 107,

    PostedBack = 109,
    ReturnedToSender = 110,
    Cancelled = 111,
    Collected = 112,

    CustomsDeclaration = 114,
    ReverseArrived = 115,
    DeliveryAttemptHD = 116,
    RejectedByRecipientHD = 117,
    RejectedByRecipient = 118,
    ReturnFromHDNoBranch = 119,

    StorageExpired = 120,
    CancelledButConsigned = 121,

    ReturnOverlimit = 122,
    ZboxDeliveryAttempt = 123,
    ZboxLastAttempt = 124,
    CarrierFirstDeliveryAttempt = 125,

    Unknown = 199
}
