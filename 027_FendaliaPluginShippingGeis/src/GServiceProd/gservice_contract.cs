// The rest of the G-Service client that gservice_prod.cs uses: its service contract and the data
// contracts of the operations the plugin calls, written from their callers. Operations the plugin
// does not call keep empty message types, enough for the client class to compile.
#nullable disable
using System.Runtime.Serialization;
using System.ServiceModel;

namespace GServiceProd {

    /// <summary>
    /// Data contract serialization matches elements by name and namespace. For that reason every
    /// contract in this file takes its namespace from this one constant.
    /// </summary>
    internal static class GService {
        public const string Ns = "http://schemas.datacontract.org/2004/07/GService.Manager";
    }

    /// <summary>
    /// ConfigurationName is the name under which client endpoint configuration refers to this
    /// contract.
    /// </summary>
    [ServiceContract(ConfigurationName = "GServiceProd.IGService")]
    public interface IGService {
        /// <summary>
        /// The service-list, add-service, wrap, pickup, order and range operations use the empty
        /// message types at the end of this file, so their requests carry no fields.
        /// </summary>
        [OperationContract] Task<ResponseOfServiceRequestArrayOfServicepMtQ0fwN> ServiceListAsync(RequestOfServiceRequestHUsxwOXq Request);
        [OperationContract] Task<ResponseOfAddServiceRequestArrayOfAddServicepMtQ0fwN> AddServiceListAsync(RequestOfAddServiceRequestHUsxwOXq Request);
        [OperationContract] Task<ResponseOfStatusRequestArrayOfStatuspMtQ0fwN> StatusListAsync(RequestOfStatusRequestHUsxwOXq Request);
        [OperationContract] Task<ResponseOfWrapRequestArrayOfWrappMtQ0fwN> WrapListAsync(RequestOfWrapRequestHUsxwOXq Request);
        /// <summary>
        /// Routing takes two countries, two zip codes and a distribution channel, and returns one
        /// DeliveryRouting with route and depot code.
        /// </summary>
        [OperationContract] Task<ResponseOfDeliveryRoutingRequestDeliveryRoutingpMtQ0fwN> DeliveryRoutingAsync(RequestOfDeliveryRoutingRequestHUsxwOXq Request);
        [OperationContract] Task<ResponseOfShipmentReqeustShipmentpMtQ0fwN> ShipmentDetailAsync(RequestOfShipmentReqeustHUsxwOXq Request);
        [OperationContract] Task<ResponseOfRouteTableRequestArrayOfRouteTablepMtQ0fwN> RouteTableAsync(RequestOfRouteTableRequestHUsxwOXq Request);
        [OperationContract] Task<ResponseOfPickUpRequestPickUppMtQ0fwN> CreatePickUpAsync(RequestOfPickUpRequestHUsxwOXq Request);
        /// <summary>
        /// Export creates the shipment from an ExportRequest. The reply's PackNumber is the only
        /// field this contract reads back.
        /// </summary>
        [OperationContract] Task<ResponseOfExportRequestExportpMtQ0fwN> InsertExportAsync(RequestOfExportRequestHUsxwOXq Request);
        [OperationContract] Task<ResponseOfOrderRequestOrderpMtQ0fwN> InsertOrderAsync(RequestOfOrderRequestHUsxwOXq Request);
        [OperationContract] Task<ResponseOfRangeRequestRangepMtQ0fwN> AssignRangeAsync(RequestOfRangeRequestHUsxwOXq Request);
        /// <summary>
        /// These two operations take plain parameters instead of a RequestOf wrapper, so no
        /// customer header is sent with them. Their replies deserialize into types with no members.
        /// </summary>
        [OperationContract] Task<HealhtyResponse> IsHealthyAsync(string AdminToken);
        [OperationContract] Task<Currency[]> GetCurrenciesAsync();
        /// <summary>
        /// Label requests list shipment numbers, and the reply returns label data as raw bytes per
        /// item.
        /// </summary>
        [OperationContract] Task<ResponseOfLabelRequestLabelResponsepMtQ0fwN> GetLabelAsync(RequestOfLabelRequestHUsxwOXq Request);
        [OperationContract] Task<ResponseOfShipmentRequestArrayOfShipmentResponsepMtQ0fwN> ListOfShipmentsAsync(RequestOfShipmentRequestHUsxwOXq Request);
        [OperationContract] Task<ResponseOfShipmentStatusRequestArrayOfShipmentStatusResponsepMtQ0fwN> ShipmentStatusAsync(RequestOfShipmentStatusRequestHUsxwOXq Request);
        [OperationContract] Task<ResponseOfPickupListRequestPickupListResponsepMtQ0fwN> GetPickupListAsync(RequestOfPickupListRequestHUsxwOXq Request);
        /// <summary>
        /// Deletion takes a list of numbers and reports a result for each number.
        /// </summary>
        [OperationContract] Task<ResponseOfDeleteShipmentRequestDeleteShipmentResponsepMtQ0fwN> DeleteShipmentAsync(RequestOfDeleteShipmentRequestHUsxwOXq Request);
        [OperationContract] Task<ResponseOfRangeDetailRequestRangeDetailResponsepMtQ0fwN> RangeDetailAsync(RequestOfRangeDetailRequestHUsxwOXq Request);
        [OperationContract] Task<ResponseOfPickupInfoRequestPickupInfoResponsepMtQ0fwN> PickupInfoAsync(RequestOfPickupInfoRequestHUsxwOXq Request);
    }

    // Every call carries the customer's code and password in its header.
    [DataContract(Namespace = GService.Ns)]
    public class RequestOf<T> {
        /// <summary>
        /// The header is not shared between calls; each request object carries its own.
        /// </summary>
        [DataMember] public RequestHeader Header { get; set; }
        [DataMember] public T Request { get; set; }
    }

    // Status tells success; on failure ErrorCode and ErrorMessage say why and ResponseObject is empty.
    [DataContract(Namespace = GService.Ns)]
    public class ResponseOf<T> {
        [DataMember] public string ErrorCode { get; set; }
        [DataMember] public string ErrorMessage { get; set; }
        [DataMember] public T ResponseObject { get; set; }
        /// <summary>
        /// OK is 0, the enum's default value, so a reply that omits Status deserializes as OK.
        /// </summary>
        [DataMember] public ResponseStatus Status { get; set; }
    }

    /// <summary>
    /// EnumMember makes each value travel by its name (OK, Error) rather than by its number.
    /// </summary>
    [DataContract(Namespace = GService.Ns)]
    public enum ResponseStatus { [EnumMember] OK = 0, [EnumMember] Error = 1 }

    /// <summary>
    /// CZ is the only value and also the default, so a header whose Language is never set sends CZ.
    /// A reply carrying any other value fails to deserialize.
    /// </summary>
    [DataContract(Namespace = GService.Ns)]
    public enum Language { [EnumMember] CZ = 0 }

    [DataContract(Namespace = GService.Ns)]
    public class RequestHeader {
        [DataMember] public string CustomerCode { get; set; }
        [DataMember] public Language Language { get; set; }
        [DataMember] public string Password { get; set; }
    }

    [DataContract(Namespace = GService.Ns)]
    public class DeliveryRoutingRequest {
        [DataMember] public string CountryIn { get; set; }
        [DataMember] public string CountryOut { get; set; }
        /// <summary>
        /// The export builder sends channel 2 for every export; the routing, route table and status
        /// requests take the channel as a separate value.
        /// </summary>
        [DataMember] public int DistributionChannel { get; set; }
        [DataMember] public string ZipCodeIn { get; set; }
        [DataMember] public string ZipCodeOut { get; set; }
    }

    [DataContract(Namespace = GService.Ns)]
    public class DeliveryRouting {
        [DataMember] public string DeliveryRoute { get; set; }
        [DataMember] public string DepCode { get; set; }
    }

    [DataContract(Namespace = GService.Ns)]
    public class RouteTableRequest {
        [DataMember] public int DistributionChannel { get; set; }
        [DataMember] public DateTime ValidDate { get; set; }
    }

    [DataContract(Namespace = GService.Ns)]
    public class RouteTable {
        [DataMember] public string Country { get; set; }
        [DataMember] public string Depot { get; set; }
        [DataMember] public int DistributionChannel { get; set; }
        [DataMember] public string Route { get; set; }
        /// <summary>
        /// Each route table row holds one zip range, given as from and to strings.
        /// </summary>
        [DataMember] public ZipCodes ZipCodes { get; set; }
    }

    [DataContract(Namespace = GService.Ns)]
    public class ZipCodes {
        [DataMember] public string ZipCodeFrom { get; set; }
        [DataMember] public string ZipCodeTo { get; set; }
    }

    [DataContract(Namespace = GService.Ns)]
    public class StatusRequest {
        [DataMember] public int DistributionChannel { get; set; }
    }

    [DataContract(Namespace = GService.Ns)]
    public class Status {
        [DataMember] public string Code { get; set; }
    }

    [DataContract(Namespace = GService.Ns)]
    public class ExportRequest {
        /// <summary>
        /// The builder sends 0 and a null currency when cash on delivery is off. A null string is
        /// still written, as an element marked nil, because EmitDefaultValue keeps its default.
        /// </summary>
        [DataMember] public string CoDCurrency { get; set; }
        [DataMember] public decimal CoDValue { get; set; }
        [DataMember] public ExportAddress DeliveryAddress { get; set; }
        [DataMember] public int DistributionChannel { get; set; }
        [DataMember] public decimal Height { get; set; }
        [DataMember] public decimal Length { get; set; }
        [DataMember] public string Note { get; set; }
        /// <summary>
        /// DateTime is serialized together with its Kind. The builder's UtcNow.Date value is a UTC
        /// midnight and is sent as UTC.
        /// </summary>
        [DataMember] public DateTime PickUpDate { get; set; }
        /// <summary>
        /// The builder fills Reference with the order's custom order number.
        /// </summary>
        [DataMember] public string Reference { get; set; }
        [DataMember] public ExportAddress SenderAddress { get; set; }
        [DataMember] public decimal Weight { get; set; }
        [DataMember] public decimal Width { get; set; }
    }

    /// <summary>
    /// One address shape serves both sender and recipient. Sender values come from the shop address
    /// and recipient values from the checkout row and the order.
    /// </summary>
    [DataContract(Namespace = GService.Ns)]
    public class ExportAddress {
        [DataMember] public string City { get; set; }
        [DataMember] public string Country { get; set; }
        [DataMember] public string Email { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public string Phone { get; set; }
        [DataMember] public string Street { get; set; }
        [DataMember] public string ZipCode { get; set; }
    }

    [DataContract(Namespace = GService.Ns)]
    public class Export {
        [DataMember] public string PackNumber { get; set; }
    }

    [DataContract(Namespace = GService.Ns)]
    public class LabelRequest {
        [DataMember] public int Format { get; set; }
        [DataMember] public int Position { get; set; }
        /// <summary>
        /// Each shipment number is wrapped in its own LabelItem object, so one call can cover
        /// several shipments.
        /// </summary>
        [DataMember] public LabelItem[] ShipmentNumbers { get; set; }
    }

    [DataContract(Namespace = GService.Ns)]
    public class LabelItem {
        [DataMember] public string ShipmentNumber { get; set; }
    }

    [DataContract(Namespace = GService.Ns)]
    public class LabelResponse {
        /// <summary>
        /// Data is the label file as bytes; in XML the serializer carries byte arrays as base64.
        /// </summary>
        [DataMember] public LabelDataItem[] LabelData { get; set; }
    }

    [DataContract(Namespace = GService.Ns)]
    public class LabelDataItem {
        [DataMember] public byte[] Data { get; set; }
    }

    [DataContract(Namespace = GService.Ns)]
    public class DeleteShipmentRequest {
        /// <summary>
        /// Member names travel as element names, so ShipmentsNumbers here and ShipmentNumbers in
        /// LabelRequest must stay spelled as they are.
        /// </summary>
        [DataMember] public DeleteShipmentItem[] ShipmentsNumbers { get; set; }
    }

    [DataContract(Namespace = GService.Ns)]
    public class DeleteShipmentItem {
        [DataMember] public string ShipmentNumber { get; set; }
    }

    [DataContract(Namespace = GService.Ns)]
    public class DeleteShipmentResponse {
        [DataMember] public DeleteShipmentResult[] ShipmentsNumbers { get; set; }
    }

    [DataContract(Namespace = GService.Ns)]
    public class DeleteShipmentResult {
        [DataMember] public string ErrorMessage { get; set; }
        /// <summary>
        /// Results are per number, so one delete call can succeed for some shipments and report an
        /// ErrorMessage for others.
        /// </summary>
        [DataMember] public bool IsStorno { get; set; }
        [DataMember] public string ShipmentNumber { get; set; }
    }

    [DataContract(Namespace = GService.Ns)]
    public class ShipmentStatusRequest {
        [DataMember] public ShipmentStatusItem[] ShipmentsNumbers { get; set; }
    }

    [DataContract(Namespace = GService.Ns)]
    public class ShipmentStatusItem {
        [DataMember] public string ShipmentNumber { get; set; }
    }

    [DataContract(Namespace = GService.Ns)]
    public class ShipmentStatusResponse {
        /// <summary>
        /// The reply has one entry per requested number, pairing it with a status code and a name.
        /// </summary>
        [DataMember] public string ShipmentNumber { get; set; }
        [DataMember] public string StatusCode { get; set; }
        [DataMember] public string StatusName { get; set; }
    }

    /// <summary>
    /// A data contract's name defaults to its class name, so renaming this class or its wrappers
    /// would change the names sent on the wire.
    /// </summary>
    [DataContract(Namespace = GService.Ns)]
    public class ShipmentReqeust {
        [DataMember] public string ShipmentNumber { get; set; }
    }

    [DataContract(Namespace = GService.Ns)]
    public class Shipment {
        [DataMember] public string ShipmentNumber { get; set; }
    }

    /// <summary>
    /// Each closed wrapper gives a generic base a fixed contract name, the class name, which the
    /// operations above use. All of its fields (header and request, or status, error and payload)
    /// come from the base.
    /// </summary>
    [DataContract(Namespace = GService.Ns)] public class RequestOfDeliveryRoutingRequestHUsxwOXq : RequestOf<DeliveryRoutingRequest> { }
    [DataContract(Namespace = GService.Ns)] public class ResponseOfDeliveryRoutingRequestDeliveryRoutingpMtQ0fwN : ResponseOf<DeliveryRouting> { }
    [DataContract(Namespace = GService.Ns)] public class RequestOfRouteTableRequestHUsxwOXq : RequestOf<RouteTableRequest> { }
    [DataContract(Namespace = GService.Ns)] public class ResponseOfRouteTableRequestArrayOfRouteTablepMtQ0fwN : ResponseOf<RouteTable[]> { }
    [DataContract(Namespace = GService.Ns)] public class RequestOfStatusRequestHUsxwOXq : RequestOf<StatusRequest> { }
    [DataContract(Namespace = GService.Ns)] public class ResponseOfStatusRequestArrayOfStatuspMtQ0fwN : ResponseOf<Status[]> { }
    [DataContract(Namespace = GService.Ns)] public class RequestOfExportRequestHUsxwOXq : RequestOf<ExportRequest> { }
    [DataContract(Namespace = GService.Ns)] public class ResponseOfExportRequestExportpMtQ0fwN : ResponseOf<Export> { }
    [DataContract(Namespace = GService.Ns)] public class RequestOfLabelRequestHUsxwOXq : RequestOf<LabelRequest> { }
    [DataContract(Namespace = GService.Ns)] public class ResponseOfLabelRequestLabelResponsepMtQ0fwN : ResponseOf<LabelResponse> { }
    [DataContract(Namespace = GService.Ns)] public class RequestOfDeleteShipmentRequestHUsxwOXq : RequestOf<DeleteShipmentRequest> { }
    [DataContract(Namespace = GService.Ns)] public class ResponseOfDeleteShipmentRequestDeleteShipmentResponsepMtQ0fwN : ResponseOf<DeleteShipmentResponse> { }
    [DataContract(Namespace = GService.Ns)] public class RequestOfShipmentStatusRequestHUsxwOXq : RequestOf<ShipmentStatusRequest> { }
    [DataContract(Namespace = GService.Ns)] public class ResponseOfShipmentStatusRequestArrayOfShipmentStatusResponsepMtQ0fwN : ResponseOf<ShipmentStatusResponse[]> { }
    [DataContract(Namespace = GService.Ns)] public class RequestOfShipmentReqeustHUsxwOXq : RequestOf<ShipmentReqeust> { }
    [DataContract(Namespace = GService.Ns)] public class ResponseOfShipmentReqeustShipmentpMtQ0fwN : ResponseOf<Shipment> { }
    [DataContract(Namespace = GService.Ns)] public class RequestOfPickupInfoRequestHUsxwOXq : RequestOf<PickupInfoRequest> { }

    /// <summary>
    /// The empty types serialize as empty elements. Reply elements they don't declare are skipped
    /// when deserializing, so their contents are lost.
    /// </summary>
    [DataContract(Namespace = GService.Ns)] public class RequestOfServiceRequestHUsxwOXq { }
    [DataContract(Namespace = GService.Ns)] public class ResponseOfServiceRequestArrayOfServicepMtQ0fwN { }
    [DataContract(Namespace = GService.Ns)] public class RequestOfAddServiceRequestHUsxwOXq { }
    [DataContract(Namespace = GService.Ns)] public class ResponseOfAddServiceRequestArrayOfAddServicepMtQ0fwN { }
    [DataContract(Namespace = GService.Ns)] public class RequestOfWrapRequestHUsxwOXq { }
    [DataContract(Namespace = GService.Ns)] public class ResponseOfWrapRequestArrayOfWrappMtQ0fwN { }
    [DataContract(Namespace = GService.Ns)] public class RequestOfPickUpRequestHUsxwOXq { }
    [DataContract(Namespace = GService.Ns)] public class ResponseOfPickUpRequestPickUppMtQ0fwN { }
    [DataContract(Namespace = GService.Ns)] public class RequestOfOrderRequestHUsxwOXq { }
    [DataContract(Namespace = GService.Ns)] public class ResponseOfOrderRequestOrderpMtQ0fwN { }
    [DataContract(Namespace = GService.Ns)] public class RequestOfRangeRequestHUsxwOXq { }
    [DataContract(Namespace = GService.Ns)] public class ResponseOfRangeRequestRangepMtQ0fwN { }
    [DataContract(Namespace = GService.Ns)] public class RequestOfShipmentRequestHUsxwOXq { }
    [DataContract(Namespace = GService.Ns)] public class ResponseOfShipmentRequestArrayOfShipmentResponsepMtQ0fwN { }
    [DataContract(Namespace = GService.Ns)] public class RequestOfPickupListRequestHUsxwOXq { }
    [DataContract(Namespace = GService.Ns)] public class ResponseOfPickupListRequestPickupListResponsepMtQ0fwN { }
    [DataContract(Namespace = GService.Ns)] public class RequestOfRangeDetailRequestHUsxwOXq { }
    [DataContract(Namespace = GService.Ns)] public class ResponseOfRangeDetailRequestRangeDetailResponsepMtQ0fwN { }
    /// <summary>
    /// The name is kept as it stands because it is the contract name on the wire.
    /// </summary>
    [DataContract(Namespace = GService.Ns)] public class HealhtyResponse { }
    [DataContract(Namespace = GService.Ns)] public class Currency { }
}
