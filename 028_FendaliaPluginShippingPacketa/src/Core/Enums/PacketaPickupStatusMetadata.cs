/*
 * Holds static lookup tables for Packeta pickup statuses. Metadata gives each status a short code
 * text and a readable description, and StatusMap turns integer status codes into the enum.
 * GetCodeText and GetDescription read only Metadata and return an empty string, not an exception,
 * when a status has no entry. Every status that StatusMap can yield also has a Metadata entry, so
 * its output can always be passed to the getters with a non-empty result. Created,
 * LinkedToNopOrder and DataSentToPacketa exist only in Metadata and can never come out of
 * StatusMap.
 */
namespace Fendalia.Plugin.Shipping.Packeta.Core.Enums
{
    public static class PacketaPickupStatusMetadata
    {
        /// <summary>
        /// Has 27 entries, one per listed status. Code texts do not always repeat the enum name;
        /// for example, PickedUpByCustomer has the text "delivered". RejectedByRecipientHD and
        /// RejectedByRecipient share the text "rejected by recipient", so a code text cannot be
        /// turned back into a single status. Any lookup keyed by text must handle that clash. A new
        /// enum value needs an entry here, or both getters return an empty string for it.
        /// </summary>
        public static readonly Dictionary<PacketaPickupStatus, StatusInfo> Metadata = new()
        {
            [PacketaPickupStatus.Created] = new StatusInfo
            {
                CodeText = "created",
                Description = "Pouze vybráno ve widgetě"
            },
            [PacketaPickupStatus.LinkedToNopOrder] = new StatusInfo
            {
                CodeText = "linked",
                Description = "Propojeno s objednávkou v NopCommerce"
            },
            [PacketaPickupStatus.DataSentToPacketa] = new StatusInfo
            {
                CodeText = "data sent",
                Description = "Data o dodávce byly odelány do Packety"
            },
            [PacketaPickupStatus.ReceivedData] = new StatusInfo
            {
                CodeText = "received data",
                Description = "We have received the packet data. Freshly created packet."
            },
            [PacketaPickupStatus.Arrived] = new StatusInfo
            {
                CodeText = "arrived",
                Description = "Packet has been accepted at our branch."
            },
            [PacketaPickupStatus.PreparedForDeparture] = new StatusInfo
            {
                CodeText = "prepared for departure",
                Description = "Packet is waiting to be dispatched from branch to destination."
            },
            [PacketaPickupStatus.Departed] = new StatusInfo
            {
                CodeText = "departed",
                Description = "Packet is on the way from origin to destination."
            },
            [PacketaPickupStatus.ReadyForPickup] = new StatusInfo
            {
                CodeText = "ready for pickup",
                Description = "Packet has been delivered to its destination, customer informed via SMS."
            },
            [PacketaPickupStatus.HandedToCarrier] = new StatusInfo
            {
                CodeText = "handed to carrier",
                Description = "Packet handed to external carrier. Tracked via external code."
            },
            [PacketaPickupStatus.PickedUpByCustomer] = new StatusInfo
            {
                CodeText = "delivered",
                Description = "Packet was picked up by the customer."
            },
            [PacketaPickupStatus.PostedBack] = new StatusInfo
            {
                CodeText = "posted back",
                Description = "Packet is on the way back to the sender."
            },
            [PacketaPickupStatus.ReturnedToSender] = new StatusInfo
            {
                CodeText = "returned",
                Description = "Packet has been returned to the sender."
            },
            [PacketaPickupStatus.Cancelled] = new StatusInfo
            {
                CodeText = "cancelled",
                Description = "Packet has been cancelled."
            },
            [PacketaPickupStatus.Collected] = new StatusInfo
            {
                CodeText = "collected",
                Description = "Packet has been collected and is on its way to the depot."
            },
            [PacketaPickupStatus.CustomsDeclaration] = new StatusInfo
            {
                CodeText = "customs",
                Description = "Customs declaration process."
            },
            [PacketaPickupStatus.ReverseArrived] = new StatusInfo
            {
                CodeText = "reverse packet arrived",
                Description = "Reverse packet has been accepted at our branch."
            },
            [PacketaPickupStatus.DeliveryAttemptHD] = new StatusInfo
            {
                CodeText = "delivery attempt",
                Description = "Home delivery attempt failed."
            },
            [PacketaPickupStatus.RejectedByRecipientHD] = new StatusInfo
            {
                CodeText = "rejected by recipient",
                Description = "HD delivery rejected by recipient."
            },
            [PacketaPickupStatus.RejectedByRecipient] = new StatusInfo
            {
                CodeText = "rejected by recipient",
                Description = "Packet rejected by recipient (non-HD)."
            },
            [PacketaPickupStatus.ReturnFromHDNoBranch] = new StatusInfo
            {
                CodeText = "return from hd no branch nearby",
                Description = "No branch nearby after failed HD attempt."
            },
            [PacketaPickupStatus.StorageExpired] = new StatusInfo
            {
                CodeText = "storage time expired",
                Description = "Storage time expired, packet returned."
            },
            [PacketaPickupStatus.CancelledButConsigned] = new StatusInfo
            {
                CodeText = "packet cancelled but consigned",
                Description = "Packet was cancelled but still consigned. Will be returned."
            },
            [PacketaPickupStatus.ReturnOverlimit] = new StatusInfo
            {
                CodeText = "return overlimit",
                Description = "Packet exceeds shipping conditions and will be returned."
            },
            [PacketaPickupStatus.ZboxDeliveryAttempt] = new StatusInfo
            {
                CodeText = "zbox delivery attempt",
                Description = "Unsuccessful delivery into Z-BOX."
            },
            [PacketaPickupStatus.ZboxLastAttempt] = new StatusInfo
            {
                CodeText = "zbox last delivery attempt",
                Description = "Last attempt into Z-BOX made. Delivery method must change."
            },
            [PacketaPickupStatus.CarrierFirstDeliveryAttempt] = new StatusInfo
            {
                CodeText = "carrier first delivery attempt",
                Description = "First delivery attempt made by external carrier."
            },
            [PacketaPickupStatus.Unknown] = new StatusInfo
            {
                CodeText = "unknown",
                Description = "Unknown packet status."
            }
        };

        /// <summary>
        /// Has 24 entries. The keys are not contiguous: 8 and 13 are absent, and 999 is listed on
        /// its own for Unknown. A missing code such as 0, 8 or 13 makes the indexer throw
        /// KeyNotFoundException, while TryGetValue returns false. Such a code does not turn into
        /// Unknown by itself; only the key 999 yields Unknown. For example, code 7 gives
        /// PickedUpByCustomer, whose code text is "delivered".
        /// </summary>
        public static readonly Dictionary<int, PacketaPickupStatus> StatusMap = new()
        {
            [1] = PacketaPickupStatus.ReceivedData,
            [2] = PacketaPickupStatus.Arrived,
            [3] = PacketaPickupStatus.PreparedForDeparture,
            [4] = PacketaPickupStatus.Departed,
            [5] = PacketaPickupStatus.ReadyForPickup,
            [6] = PacketaPickupStatus.HandedToCarrier,
            [7] = PacketaPickupStatus.PickedUpByCustomer,
            [9] = PacketaPickupStatus.PostedBack,
            [10] = PacketaPickupStatus.ReturnedToSender,
            [11] = PacketaPickupStatus.Cancelled,
            [12] = PacketaPickupStatus.Collected,
            [14] = PacketaPickupStatus.CustomsDeclaration,
            [15] = PacketaPickupStatus.ReverseArrived,
            [16] = PacketaPickupStatus.DeliveryAttemptHD,
            [17] = PacketaPickupStatus.RejectedByRecipientHD,
            [18] = PacketaPickupStatus.RejectedByRecipient,
            [19] = PacketaPickupStatus.ReturnFromHDNoBranch,
            [20] = PacketaPickupStatus.StorageExpired,
            [21] = PacketaPickupStatus.CancelledButConsigned,
            [22] = PacketaPickupStatus.ReturnOverlimit,
            [23] = PacketaPickupStatus.ZboxDeliveryAttempt,
            [24] = PacketaPickupStatus.ZboxLastAttempt,
            [25] = PacketaPickupStatus.CarrierFirstDeliveryAttempt,
            [999] = PacketaPickupStatus.Unknown,
        };

        /// <summary>
        /// Looks the status up with TryGetValue, so an unlisted status gives an empty string
        /// instead of an exception. For example, PickedUpByCustomer gives "delivered" and Unknown
        /// gives "unknown".
        /// </summary>
        public static string GetCodeText(PacketaPickupStatus status)
        {
            return Metadata.TryGetValue(status, out var meta)
                ? meta.CodeText
                : string.Empty;
        }

        /// <summary>
        /// Works the same way as GetCodeText but returns the description. For example, Cancelled
        /// gives "Packet has been cancelled.", and a status with no Metadata entry gives an empty
        /// string.
        /// </summary>
        public static string GetDescription(PacketaPickupStatus status)
        {
            return Metadata.TryGetValue(status, out var meta)
                ? meta.Description
                : string.Empty;
        }

        /// <summary>
        /// Is the value type of Metadata. Its properties start as null, and the null-forgiving
        /// initializers only silence nullability warnings. A StatusInfo built without setting both
        /// properties would hand null to the getters. Every entry in Metadata sets both, so the
        /// getters never return null for a listed status.
        /// </summary>
        public class StatusInfo
        {
            public string CodeText { get; set; } = null!;
            public string Description { get; set; } = null!;
        }
    }
}
