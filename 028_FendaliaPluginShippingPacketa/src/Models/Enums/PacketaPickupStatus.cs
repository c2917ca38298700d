/*
 * Status of a PacketaShipment record. Values 0 to 2 come first; PacketaOrderPlacedConsumer moves a
 * record from Created to LinkedToNopOrder. Values from 101 upward are sparse, with 108 and 113
 * absent, and Unknown is 199.
 */
namespace Fendalia.Plugin.Shipping.Packeta.Models.Enums;

public enum PacketaPickupStatus
{
    Created = 0,
    LinkedToNopOrder = 1,
    DataSentToPacketa = 2,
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
