// The request and response wrappers, attribute, result and fault types that Packetery and
// PacketeryClient use and the generated files beside this one lack, written from their callers:
// members only where this plug-in reads or sets them, serialized as the generated types are.
namespace PacketaSoapService {

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.zasilkovna.cz/api/soap.wsdl")]
    public partial class PacketAttributes {
        /// <summary>
        /// Under XmlSerializer formatting, each property becomes a child element named exactly like
        /// the property, written in declaration order. Renaming or reordering a property changes
        /// the XML the service receives.
        /// </summary>
        public string number { get; set; }
        public string name { get; set; }
        public string surname { get; set; }
        public string email { get; set; }
        public string phone { get; set; }
        /// <summary>
        /// addressId is unsigned and has no optional marking, so it is always written; left unset,
        /// it goes out as 0.
        /// </summary>
        public uint addressId { get; set; }
        /// <summary>
        /// XmlSerializer finds ShouldSerializecod by its name, ShouldSerialize plus the property
        /// name. Renaming cod without renaming that method would stop the method from applying.
        /// </summary>
        public decimal? cod { get; set; }
        /// <summary>
        /// value and weight are plain decimals with no ShouldSerialize method, so both are written
        /// even when they are 0.
        /// </summary>
        public decimal value { get; set; }
        public decimal weight { get; set; }
        public string currency { get; set; }
        public string eshop { get; set; }
        public string street { get; set; }
        public string houseNumber { get; set; }
        public string city { get; set; }
        public string zip { get; set; }
        public string note { get; set; }
        /// <summary>
        /// size is a reference type without a nullable marking, so a null Size leaves its element
        /// out. The same holds for the string properties above.
        /// </summary>
        public Size size { get; set; }

        // No cash on delivery leaves the element out.
        public bool ShouldSerializecod() => this.cod.HasValue;
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.zasilkovna.cz/api/soap.wsdl")]
    public partial class PickupAddress {
        /// <summary>
        /// Address details for a courier pickup, carried in createCourierPickupRequest. Every
        /// member is a string, so any member left null is omitted from the message.
        /// </summary>
        public string companyName { get; set; }
        public string personName { get; set; }
        public string personSurname { get; set; }
        public string email { get; set; }
        public string phone { get; set; }
        public string street { get; set; }
        public string houseNumber { get; set; }
        public string city { get; set; }
        public string zip { get; set; }
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.zasilkovna.cz/api/soap.wsdl")]
    public partial class PickupDate {
        /// <summary>
        /// Both bounds are full DateTime values with no DataType hint. They are written as
        /// xs:dateTime, including the time of day, unlike the date-only field in
        /// packetSetStoredUntilRequest.
        /// </summary>
        public System.DateTime from { get; set; }
        public System.DateTime to { get; set; }
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.zasilkovna.cz/api/soap.wsdl")]
    public partial class PacketIdDetail {
        /// <summary>
        /// The new packet's id comes back as a string, the same type that the per-packet requests
        /// below send as packetId.
        /// </summary>
        public string id { get; set; }
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.zasilkovna.cz/api/soap.wsdl")]
    public partial class CurrentStatusRecord {
        /// <summary>
        /// statusCode is read as an unsigned number, so a reply holding a negative code would fail
        /// to deserialize. statusText is the accompanying text.
        /// </summary>
        public uint statusCode { get; set; }
        public string statusText { get; set; }
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.zasilkovna.cz/api/soap.wsdl")]
    public partial class CourierPickupResult {
        /// <summary>
        /// Both ids arrive as strings. pickupId has the same name and type as the field
        /// cancelCourierPickupRequest sends.
        /// </summary>
        public string pickupId { get; set; }
        public string externalId { get; set; }
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.zasilkovna.cz/api/soap.wsdl")]
    public partial class PacketAttributesFault {
        /// <summary>
        /// XmlArrayItem names each entry fault, so the list reads as one attributes element holding
        /// fault elements. IsNullable=false skips null entries when writing.
        /// </summary>
        [System.Xml.Serialization.XmlArrayItemAttribute("fault", IsNullable=false)]
        public AttributeFault[] attributes { get; set; }
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.zasilkovna.cz/api/soap.wsdl")]
    public partial class AttributeFault {
        /// <summary>
        /// Maps the two child elements of each fault entry. XmlSerializer ignores reply elements
        /// with any other name instead of failing on them.
        /// </summary>
        public string name { get; set; }
        public string fault { get; set; }
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.zasilkovna.cz/api/soap.wsdl")]
    public partial class ClaimAttributes {
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.zasilkovna.cz/api/soap.wsdl")]
    public partial class ClaimWithPasswordAttributes {
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.zasilkovna.cz/api/soap.wsdl")]
    public partial class PacketB2BAttributes {
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.zasilkovna.cz/api/soap.wsdl")]
    public partial class UpdatePacketAttributes {
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.zasilkovna.cz/api/soap.wsdl")]
    public partial class StorageFileAttributes {
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.zasilkovna.cz/api/soap.wsdl")]
    public partial class ListStorageFileAttributes {
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.zasilkovna.cz/api/soap.wsdl")]
    public partial class PacketConsignerAttributes {
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.zasilkovna.cz/api/soap.wsdl")]
    public partial class PickupAddressOptions {
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.zasilkovna.cz/api/soap.wsdl")]
    public partial class AccessDeniedFault {
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.zasilkovna.cz/api/soap.wsdl")]
    public partial class ArgumentsFault {
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.zasilkovna.cz/api/soap.wsdl")]
    public partial class CancelNotAllowedFault {
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.zasilkovna.cz/api/soap.wsdl")]
    public partial class CodUpdateNotAllowedFault {
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.zasilkovna.cz/api/soap.wsdl")]
    public partial class CustomBarcodeNotAllowedFault {
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.zasilkovna.cz/api/soap.wsdl")]
    public partial class DateOutOfRangeFault {
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.zasilkovna.cz/api/soap.wsdl")]
    public partial class DispatchOrderInvalidPdfFault {
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.zasilkovna.cz/api/soap.wsdl")]
    public partial class DispatchOrderNotAllowedFault {
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.zasilkovna.cz/api/soap.wsdl")]
    public partial class DispatchOrderUnknownCodeFault {
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.zasilkovna.cz/api/soap.wsdl")]
    public partial class ExternalGatewayFault {
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.zasilkovna.cz/api/soap.wsdl")]
    public partial class InvalidCourierNumber {
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.zasilkovna.cz/api/soap.wsdl")]
    public partial class InvalidEmailAddressFault {
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.zasilkovna.cz/api/soap.wsdl")]
    public partial class InvalidPhoneNumberFault {
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.zasilkovna.cz/api/soap.wsdl")]
    public partial class NoPacketCourierDataFault {
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.zasilkovna.cz/api/soap.wsdl")]
    public partial class NoPacketIdsFault {
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.zasilkovna.cz/api/soap.wsdl")]
    public partial class NotSupportedFault {
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.zasilkovna.cz/api/soap.wsdl")]
    public partial class PacketIdFault {
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.zasilkovna.cz/api/soap.wsdl")]
    public partial class PacketIdsFault {
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.zasilkovna.cz/api/soap.wsdl")]
    public partial class SenderNotExists {
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.zasilkovna.cz/api/soap.wsdl")]
    public partial class ShipmentNotFoundFault {
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.zasilkovna.cz/api/soap.wsdl")]
    public partial class TooLateToUpdateCodFault {
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.zasilkovna.cz/api/soap.wsdl")]
    public partial class UnknownLabelFormatFault {
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.zasilkovna.cz/api/soap.wsdl")]
    public enum ead {
    }

    /// <summary>
    /// IsWrapped puts the body members inside a single packetAttributesValid element in the given
    /// wrapper namespace. Namespace="" writes each member as an unqualified child, and Order fixes
    /// their sequence.
    /// </summary>
    [System.ServiceModel.MessageContractAttribute(WrapperName="packetAttributesValid", WrapperNamespace="http://www.zasilkovna.cz/api/soap.wsdl2", IsWrapped=true)]
    public class packetAttributesValidRequest {
        /// <summary>
        /// Every request in this file puts the API password first, at Order 0, as a plain body
        /// element rather than a SOAP header.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public string apiPassword;
        /// <summary>
        /// This is the same PacketAttributes type createPacketRequest uses, so validating a packet
        /// and creating it send the same element structure.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=1)]
        public PacketAttributes attributes;
    }

    /// <summary>
    /// Declares no body members, so the caller gets back an empty object. The only information is
    /// that the call completed without a fault.
    /// </summary>
    [System.ServiceModel.MessageContractAttribute(WrapperName="packetAttributesValidResponse", WrapperNamespace="http://www.zasilkovna.cz/api/soap.wsdl", IsWrapped=true)]
    public class packetAttributesValidResponse {
    }

    /// <summary>
    /// Same layout as packetAttributesValidRequest, but the second member is a ClaimAttributes,
    /// which declares no properties.
    /// </summary>
    [System.ServiceModel.MessageContractAttribute(WrapperName="packetClaimAttributesValid", WrapperNamespace="http://www.zasilkovna.cz/api/soap.wsdl2", IsWrapped=true)]
    public class packetClaimAttributesValidRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public string apiPassword;
        /// <summary>
        /// An empty ClaimAttributes instance is written as an empty element, while null leaves the
        /// element out altogether.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=1)]
        public ClaimAttributes claimAttributes;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="packetClaimAttributesValidResponse", WrapperNamespace="http://www.zasilkovna.cz/api/soap.wsdl", IsWrapped=true)]
    public class packetClaimAttributesValidResponse {
    }

    /// <summary>
    /// Sends a single packet: the password followed by one PacketAttributes element.
    /// </summary>
    [System.ServiceModel.MessageContractAttribute(WrapperName="createPacket", WrapperNamespace="http://www.zasilkovna.cz/api/soap.wsdl2", IsWrapped=true)]
    public class createPacketRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public string apiPassword;
        /// <summary>
        /// The element takes its name, attributes, from this field, whatever name the
        /// PacketAttributes type carries.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=1)]
        public PacketAttributes attributes;
    }

    /// <summary>
    /// Only three response wrappers here have members: this one, packetStatusResponse and
    /// createCourierPickupResponse. Every other response wrapper declares none.
    /// </summary>
    [System.ServiceModel.MessageContractAttribute(WrapperName="createPacketResponse", WrapperNamespace="http://www.zasilkovna.cz/api/soap.wsdl", IsWrapped=true)]
    public class createPacketResponse {
        /// <summary>
        /// The field name must equal the reply element's local name. A reply element named
        /// differently would leave this field null.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public PacketIdDetail createPacketResult;
    }

    /// <summary>
    /// Identifies the packet by packetId alone. Besides the password, the request carries nothing
    /// else.
    /// </summary>
    [System.ServiceModel.MessageContractAttribute(WrapperName="cancelPacket", WrapperNamespace="http://www.zasilkovna.cz/api/soap.wsdl2", IsWrapped=true)]
    public class cancelPacketRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public string apiPassword;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=1)]
        public string packetId;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="cancelPacketResponse", WrapperNamespace="http://www.zasilkovna.cz/api/soap.wsdl", IsWrapped=true)]
    public class cancelPacketResponse {
    }

    /// <summary>
    /// Batch form of createPacket: an array of packets and a transaction flag follow the password,
    /// at Order 1 and 2.
    /// </summary>
    [System.ServiceModel.MessageContractAttribute(WrapperName="createPackets", WrapperNamespace="http://www.zasilkovna.cz/api/soap.wsdl2", IsWrapped=true)]
    public class createPacketsRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public string apiPassword;
        /// <summary>
        /// XmlArray makes packets one wrapping element, and XmlArrayItem names each child
        /// attributes. The children are qualified by the namespace given on the item attribute,
        /// although the wrapping element itself is unqualified. Null entries in the array are
        /// skipped.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=1)]
        [System.Xml.Serialization.XmlArrayAttribute()]
        [System.Xml.Serialization.XmlArrayItemAttribute("attributes", Namespace="http://www.zasilkovna.cz/api/soap.wsdl", IsNullable=false)]
        public PacketAttributes[] packets;
        /// <summary>
        /// transaction is a plain bool, so it is always sent, and it goes out as false when unset.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=2)]
        public bool transaction;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="createPacketsResponse", WrapperNamespace="http://www.zasilkovna.cz/api/soap.wsdl", IsWrapped=true)]
    public class createPacketsResponse {
    }

    /// <summary>
    /// Unlike createPacketsRequest, this request takes one PacketB2BAttributes object rather than
    /// an array. The object declares no properties of its own.
    /// </summary>
    [System.ServiceModel.MessageContractAttribute(WrapperName="createPacketsB2B", WrapperNamespace="http://www.zasilkovna.cz/api/soap.wsdl2", IsWrapped=true)]
    public class createPacketsB2BRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public string apiPassword;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=1)]
        public PacketB2BAttributes packetB2BAttributes;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="createPacketsB2BResponse", WrapperNamespace="http://www.zasilkovna.cz/api/soap.wsdl", IsWrapped=true)]
    public class createPacketsB2BResponse {
    }

    /// <summary>
    /// Same body as packetClaimAttributesValidRequest, so the claim that is checked and the claim
    /// that is created share one element shape.
    /// </summary>
    [System.ServiceModel.MessageContractAttribute(WrapperName="createPacketClaim", WrapperNamespace="http://www.zasilkovna.cz/api/soap.wsdl2", IsWrapped=true)]
    public class createPacketClaimRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public string apiPassword;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=1)]
        public ClaimAttributes claimAttributes;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="createPacketClaimResponse", WrapperNamespace="http://www.zasilkovna.cz/api/soap.wsdl", IsWrapped=true)]
    public class createPacketClaimResponse {
    }

    /// <summary>
    /// Differs from createPacketClaimRequest only in the wrapper name, the member name and the
    /// attributes type.
    /// </summary>
    [System.ServiceModel.MessageContractAttribute(WrapperName="createPacketClaimWithPassword", WrapperNamespace="http://www.zasilkovna.cz/api/soap.wsdl2", IsWrapped=true)]
    public class createPacketClaimWithPasswordRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public string apiPassword;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=1)]
        public ClaimWithPasswordAttributes claimWithPasswordAttributes;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="createPacketClaimWithPasswordResponse", WrapperNamespace="http://www.zasilkovna.cz/api/soap.wsdl", IsWrapped=true)]
    public class createPacketClaimWithPasswordResponse {
    }

    /// <summary>
    /// Carries the password, then a list of packet ids, then a customBarcode string.
    /// </summary>
    [System.ServiceModel.MessageContractAttribute(WrapperName="createShipment", WrapperNamespace="http://www.zasilkovna.cz/api/soap.wsdl2", IsWrapped=true)]
    public class createShipmentRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public string apiPassword;
        /// <summary>
        /// Each id goes out as an id element inside packetIds, the same item layout
        /// createCourierPickupRequest uses for its packetIds.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=1)]
        [System.Xml.Serialization.XmlArrayAttribute()]
        [System.Xml.Serialization.XmlArrayItemAttribute("id", Namespace="http://www.zasilkovna.cz/api/soap.wsdl", IsNullable=false)]
        public string[] packetIds;
        /// <summary>
        /// A null customBarcode leaves its element out, because it is a reference type with no
        /// nullable marking.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=2)]
        public string customBarcode;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="createShipmentResponse", WrapperNamespace="http://www.zasilkovna.cz/api/soap.wsdl", IsWrapped=true)]
    public class createShipmentResponse {
    }

    /// <summary>
    /// Sends a shipmentId string, and its response wrapper declares no members.
    /// </summary>
    [System.ServiceModel.MessageContractAttribute(WrapperName="shipmentPackets", WrapperNamespace="http://www.zasilkovna.cz/api/soap.wsdl2", IsWrapped=true)]
    public class shipmentPacketsRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public string apiPassword;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=1)]
        public string shipmentId;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="shipmentPacketsResponse", WrapperNamespace="http://www.zasilkovna.cz/api/soap.wsdl", IsWrapped=true)]
    public class shipmentPacketsResponse {
    }

    /// <summary>
    /// The only request here with constructors, so a caller can build it with the password and
    /// packet id in one expression.
    /// </summary>
    [System.ServiceModel.MessageContractAttribute(WrapperName="packetStatus", WrapperNamespace="http://www.zasilkovna.cz/api/soap.wsdl2", IsWrapped=true)]
    public class packetStatusRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public string apiPassword;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=1)]
        public string packetId;

        /// <summary>
        /// Needed because declaring the two-argument constructor removes the implicit parameterless
        /// one, and XmlSerializer requires a public parameterless constructor.
        /// </summary>
        public packetStatusRequest() {
        }

        /// <summary>
        /// Assigns the fields in the same sequence as their Order values: the password, then the
        /// packet id.
        /// </summary>
        public packetStatusRequest(string apiPassword, string packetId) {
            this.apiPassword = apiPassword;
            this.packetId = packetId;
        }
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="packetStatusResponse", WrapperNamespace="http://www.zasilkovna.cz/api/soap.wsdl", IsWrapped=true)]
    public class packetStatusResponse {
        /// <summary>
        /// The result is read into a CurrentStatusRecord, which gives the numeric status code and
        /// its text.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public CurrentStatusRecord packetStatusResult;
    }

    /// <summary>
    /// The tracking, courier tracking, stored-until lookup, packetCod and packetInfo requests all
    /// share this body with the cancel and status requests: the password, then packetId.
    /// </summary>
    [System.ServiceModel.MessageContractAttribute(WrapperName="packetTracking", WrapperNamespace="http://www.zasilkovna.cz/api/soap.wsdl2", IsWrapped=true)]
    public class packetTrackingRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public string apiPassword;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=1)]
        public string packetId;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="packetTrackingResponse", WrapperNamespace="http://www.zasilkovna.cz/api/soap.wsdl", IsWrapped=true)]
    public class packetTrackingResponse {
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="packetCourierTracking", WrapperNamespace="http://www.zasilkovna.cz/api/soap.wsdl2", IsWrapped=true)]
    public class packetCourierTrackingRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public string apiPassword;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=1)]
        public string packetId;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="packetCourierTrackingResponse", WrapperNamespace="http://www.zasilkovna.cz/api/soap.wsdl", IsWrapped=true)]
    public class packetCourierTrackingResponse {
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="packetGetStoredUntil", WrapperNamespace="http://www.zasilkovna.cz/api/soap.wsdl2", IsWrapped=true)]
    public class packetGetStoredUntilRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public string apiPassword;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=1)]
        public string packetId;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="packetGetStoredUntilResponse", WrapperNamespace="http://www.zasilkovna.cz/api/soap.wsdl", IsWrapped=true)]
    public class packetGetStoredUntilResponse {
    }

    /// <summary>
    /// Same as the stored-until lookup, plus a date member at Order 2.
    /// </summary>
    [System.ServiceModel.MessageContractAttribute(WrapperName="packetSetStoredUntil", WrapperNamespace="http://www.zasilkovna.cz/api/soap.wsdl2", IsWrapped=true)]
    public class packetSetStoredUntilRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public string apiPassword;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=1)]
        public string packetId;
        /// <summary>
        /// DataType date makes XmlSerializer write only the calendar date, so any time of day on
        /// this DateTime is dropped.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=2)]
        [System.Xml.Serialization.XmlElementAttribute(DataType="date")]
        public System.DateTime date;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="packetSetStoredUntilResponse", WrapperNamespace="http://www.zasilkovna.cz/api/soap.wsdl", IsWrapped=true)]
    public class packetSetStoredUntilResponse {
    }

    /// <summary>
    /// Takes a sender string where most requests here take a packet id.
    /// </summary>
    [System.ServiceModel.MessageContractAttribute(WrapperName="senderGetReturnRouting", WrapperNamespace="http://www.zasilkovna.cz/api/soap.wsdl2", IsWrapped=true)]
    public class senderGetReturnRoutingRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public string apiPassword;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=1)]
        public string sender;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="senderGetReturnRoutingResponse", WrapperNamespace="http://www.zasilkovna.cz/api/soap.wsdl", IsWrapped=true)]
    public class senderGetReturnRoutingResponse {
    }

    /// <summary>
    /// Besides the password, sends email, phone and addressId. addressId is the same unsigned type
    /// that PacketAttributes uses, and it is always written.
    /// </summary>
    [System.ServiceModel.MessageContractAttribute(WrapperName="adviseBranch", WrapperNamespace="http://www.zasilkovna.cz/api/soap.wsdl2", IsWrapped=true)]
    public class adviseBranchRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public string apiPassword;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=1)]
        public string email;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=2)]
        public string phone;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=3)]
        public uint addressId;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="adviseBranchResponse", WrapperNamespace="http://www.zasilkovna.cz/api/soap.wsdl", IsWrapped=true)]
    public class adviseBranchResponse {
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="packetCod", WrapperNamespace="http://www.zasilkovna.cz/api/soap.wsdl2", IsWrapped=true)]
    public class packetCodRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public string apiPassword;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=1)]
        public string packetId;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="packetCodResponse", WrapperNamespace="http://www.zasilkovna.cz/api/soap.wsdl", IsWrapped=true)]
    public class packetCodResponse {
    }

    /// <summary>
    /// Three members: the password, the packet id, then an updateAttributes object whose type
    /// declares no properties.
    /// </summary>
    [System.ServiceModel.MessageContractAttribute(WrapperName="updatePacket", WrapperNamespace="http://www.zasilkovna.cz/api/soap.wsdl2", IsWrapped=true)]
    public class updatePacketRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public string apiPassword;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=1)]
        public string packetId;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=2)]
        public UpdatePacketAttributes updateAttributes;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="updatePacketResponse", WrapperNamespace="http://www.zasilkovna.cz/api/soap.wsdl", IsWrapped=true)]
    public class updatePacketResponse {
    }

    /// <summary>
    /// getConsignmentPassword, createStorageFile and listStorageFile each pair the password with
    /// one object of a property-less type. Their bodies differ only in wrapper name, member name
    /// and type.
    /// </summary>
    [System.ServiceModel.MessageContractAttribute(WrapperName="getConsignmentPassword", WrapperNamespace="http://www.zasilkovna.cz/api/soap.wsdl2", IsWrapped=true)]
    public class getConsignmentPasswordRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public string apiPassword;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=1)]
        public PacketConsignerAttributes packetConsignerAttributes;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="getConsignmentPasswordResponse", WrapperNamespace="http://www.zasilkovna.cz/api/soap.wsdl", IsWrapped=true)]
    public class getConsignmentPasswordResponse {
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="createStorageFile", WrapperNamespace="http://www.zasilkovna.cz/api/soap.wsdl2", IsWrapped=true)]
    public class createStorageFileRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public string apiPassword;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=1)]
        public StorageFileAttributes storageFileAttributes;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="createStorageFileResponse", WrapperNamespace="http://www.zasilkovna.cz/api/soap.wsdl", IsWrapped=true)]
    public class createStorageFileResponse {
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="listStorageFile", WrapperNamespace="http://www.zasilkovna.cz/api/soap.wsdl2", IsWrapped=true)]
    public class listStorageFileRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public string apiPassword;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=1)]
        public ListStorageFileAttributes listStorageFileAttributes;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="listStorageFileResponse", WrapperNamespace="http://www.zasilkovna.cz/api/soap.wsdl", IsWrapped=true)]
    public class listStorageFileResponse {
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="packetInfo", WrapperNamespace="http://www.zasilkovna.cz/api/soap.wsdl2", IsWrapped=true)]
    public class packetInfoRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public string apiPassword;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=1)]
        public string packetId;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="packetInfoResponse", WrapperNamespace="http://www.zasilkovna.cz/api/soap.wsdl", IsWrapped=true)]
    public class packetInfoResponse {
    }

    /// <summary>
    /// Shares its first three members with createCourierPickupRequest (password, eshop, addressId),
    /// then sends the pickup address and date, but no packet ids or note.
    /// </summary>
    [System.ServiceModel.MessageContractAttribute(WrapperName="courierPickupOptions", WrapperNamespace="http://www.zasilkovna.cz/api/soap.wsdl2", IsWrapped=true)]
    public class courierPickupOptionsRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public string apiPassword;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=1)]
        public string eshop;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=2)]
        public uint addressId;
        // Qualified, so that it does not clash with createCourierPickup's unqualified pickupAddress of another type.
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.zasilkovna.cz/api/soap.wsdl", Order=3)]
        public PickupAddressOptions pickupAddress;
        /// <summary>
        /// Uses the same PickupDate type, at the same Order 4 position, as
        /// createCourierPickupRequest.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=4)]
        public PickupDate pickupDate;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="courierPickupOptionsResponse", WrapperNamespace="http://www.zasilkovna.cz/api/soap.wsdl", IsWrapped=true)]
    public class courierPickupOptionsResponse {
    }

    /// <summary>
    /// The largest request here, with seven members from Order 0 to 6. It ends with the packet ids
    /// and a free-text note, and a null note is left out.
    /// </summary>
    [System.ServiceModel.MessageContractAttribute(WrapperName="createCourierPickup", WrapperNamespace="http://www.zasilkovna.cz/api/soap.wsdl2", IsWrapped=true)]
    public class createCourierPickupRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public string apiPassword;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=1)]
        public string eshop;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=2)]
        public uint addressId;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=3)]
        public PickupAddress pickupAddress;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=4)]
        public PickupDate pickupDate;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=5)]
        [System.Xml.Serialization.XmlArrayAttribute()]
        [System.Xml.Serialization.XmlArrayItemAttribute("id", Namespace="http://www.zasilkovna.cz/api/soap.wsdl", IsNullable=false)]
        public string[] packetIds;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=6)]
        public string note;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="createCourierPickupResponse", WrapperNamespace="http://www.zasilkovna.cz/api/soap.wsdl", IsWrapped=true)]
    public class createCourierPickupResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public CourierPickupResult createCourierPickupResult;
    }

    /// <summary>
    /// Sends only the password and a pickupId string.
    /// </summary>
    [System.ServiceModel.MessageContractAttribute(WrapperName="cancelCourierPickup", WrapperNamespace="http://www.zasilkovna.cz/api/soap.wsdl2", IsWrapped=true)]
    public class cancelCourierPickupRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public string apiPassword;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=1)]
        public string pickupId;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="cancelCourierPickupResponse", WrapperNamespace="http://www.zasilkovna.cz/api/soap.wsdl", IsWrapped=true)]
    public class cancelCourierPickupResponse {
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="senderGetReturnStringResponse", WrapperNamespace="http://www.zasilkovna.cz/api/soap.wsdl", IsWrapped=true)]
    public class senderGetReturnStringResponse {
    }
}
