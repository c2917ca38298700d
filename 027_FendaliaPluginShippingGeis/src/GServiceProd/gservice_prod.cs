namespace GServiceProd {
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="PickupInfoRequest", Namespace="http://schemas.datacontract.org/2004/07/GService.Manager")]
    public class PickupInfoRequest : object {
        
        private System.DateTime DateField;

        private int DistributionChannelField;

        private bool IsOrderField;

        private string TemperatureModeField;

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public System.DateTime Date {
            get {
                return this.DateField;
            }
            set {
                this.DateField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public int DistributionChannel {
            get {
                return this.DistributionChannelField;
            }
            set {
                this.DistributionChannelField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public bool IsOrder {
            get {
                return this.IsOrderField;
            }
            set {
                this.IsOrderField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string TemperatureMode {
            get {
                return this.TemperatureModeField;
            }
            set {
                this.TemperatureModeField = value;
            }
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ResponseOfPickupInfoRequestPickupInfoResponsepMtQ0fwN", Namespace="http://schemas.datacontract.org/2004/07/GService.Manager")]
    public class ResponseOfPickupInfoRequestPickupInfoResponsepMtQ0fwN : object {
        
        private string ErrorCodeField;

        private string ErrorMessageField;

        private RequestOfPickupInfoRequestHUsxwOXq RequestField;

        private PickupInfoResponse ResponseObjectField;

        private ResponseStatus StatusField;

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ErrorCode {
            get {
                return this.ErrorCodeField;
            }
            set {
                this.ErrorCodeField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ErrorMessage {
            get {
                return this.ErrorMessageField;
            }
            set {
                this.ErrorMessageField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public RequestOfPickupInfoRequestHUsxwOXq Request {
            get {
                return this.RequestField;
            }
            set {
                this.RequestField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public PickupInfoResponse ResponseObject {
            get {
                return this.ResponseObjectField;
            }
            set {
                this.ResponseObjectField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public ResponseStatus Status {
            get {
                return this.StatusField;
            }
            set {
                this.StatusField = value;
            }
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="PickupInfoResponse", Namespace="http://schemas.datacontract.org/2004/07/GService.Manager")]
    public class PickupInfoResponse : object {
        
        private string MessageField;

        private PickupInfoItem[] PickupsField;

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Message {
            get {
                return this.MessageField;
            }
            set {
                this.MessageField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public PickupInfoItem[] Pickups {
            get {
                return this.PickupsField;
            }
            set {
                this.PickupsField = value;
            }
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="PickupInfoItem", Namespace="http://schemas.datacontract.org/2004/07/GService.Manager")]
    public class PickupInfoItem : object {
        
        private string CityField;

        private string CountryCodeField;

        private System.DateTime DateField;

        private int DistributionChannelField;

        private bool IsOrderField;

        private string NameField;

        private string StateField;

        private string StateIdField;

        private string StreetField;

        private string ZipCodeField;

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string City {
            get {
                return this.CityField;
            }
            set {
                this.CityField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string CountryCode {
            get {
                return this.CountryCodeField;
            }
            set {
                this.CountryCodeField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.DateTime Date {
            get {
                return this.DateField;
            }
            set {
                this.DateField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public int DistributionChannel {
            get {
                return this.DistributionChannelField;
            }
            set {
                this.DistributionChannelField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsOrder {
            get {
                return this.IsOrderField;
            }
            set {
                this.IsOrderField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Name {
            get {
                return this.NameField;
            }
            set {
                this.NameField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string State {
            get {
                return this.StateField;
            }
            set {
                this.StateField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string StateId {
            get {
                return this.StateIdField;
            }
            set {
                this.StateIdField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Street {
            get {
                return this.StreetField;
            }
            set {
                this.StreetField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ZipCode {
            get {
                return this.ZipCodeField;
            }
            set {
                this.ZipCodeField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    public class GServiceClient : System.ServiceModel.ClientBase<IGService>, IGService {
        
        public GServiceClient() : 
                base(GServiceClient.GetDefaultBinding(), GServiceClient.GetDefaultEndpointAddress()) {
            this.Endpoint.Name = EndpointConfiguration.BasicHttpBinding_IGService.ToString();
        }
        
        public GServiceClient(EndpointConfiguration endpointConfiguration) : 
                base(GServiceClient.GetBindingForEndpoint(endpointConfiguration), GServiceClient.GetEndpointAddress(endpointConfiguration)) {
            this.Endpoint.Name = endpointConfiguration.ToString();
        }
        
        public GServiceClient(EndpointConfiguration endpointConfiguration, string remoteAddress) : 
                base(GServiceClient.GetBindingForEndpoint(endpointConfiguration), new System.ServiceModel.EndpointAddress(remoteAddress)) {
            this.Endpoint.Name = endpointConfiguration.ToString();
        }
        
        public GServiceClient(EndpointConfiguration endpointConfiguration, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(GServiceClient.GetBindingForEndpoint(endpointConfiguration), remoteAddress) {
            this.Endpoint.Name = endpointConfiguration.ToString();
        }
        
        public GServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public System.Threading.Tasks.Task<ResponseOfServiceRequestArrayOfServicepMtQ0fwN> ServiceListAsync(RequestOfServiceRequestHUsxwOXq Request) {
            return base.Channel.ServiceListAsync(Request);
        }
        
        public System.Threading.Tasks.Task<ResponseOfAddServiceRequestArrayOfAddServicepMtQ0fwN> AddServiceListAsync(RequestOfAddServiceRequestHUsxwOXq Request) {
            return base.Channel.AddServiceListAsync(Request);
        }
        
        public System.Threading.Tasks.Task<ResponseOfStatusRequestArrayOfStatuspMtQ0fwN> StatusListAsync(RequestOfStatusRequestHUsxwOXq Request) {
            return base.Channel.StatusListAsync(Request);
        }
        
        public System.Threading.Tasks.Task<ResponseOfWrapRequestArrayOfWrappMtQ0fwN> WrapListAsync(RequestOfWrapRequestHUsxwOXq Request) {
            return base.Channel.WrapListAsync(Request);
        }
        
        public System.Threading.Tasks.Task<ResponseOfDeliveryRoutingRequestDeliveryRoutingpMtQ0fwN> DeliveryRoutingAsync(RequestOfDeliveryRoutingRequestHUsxwOXq Request) {
            return base.Channel.DeliveryRoutingAsync(Request);
        }
        
        public System.Threading.Tasks.Task<ResponseOfShipmentReqeustShipmentpMtQ0fwN> ShipmentDetailAsync(RequestOfShipmentReqeustHUsxwOXq Request) {
            return base.Channel.ShipmentDetailAsync(Request);
        }
        
        public System.Threading.Tasks.Task<ResponseOfRouteTableRequestArrayOfRouteTablepMtQ0fwN> RouteTableAsync(RequestOfRouteTableRequestHUsxwOXq Request) {
            return base.Channel.RouteTableAsync(Request);
        }
        
        public System.Threading.Tasks.Task<ResponseOfPickUpRequestPickUppMtQ0fwN> CreatePickUpAsync(RequestOfPickUpRequestHUsxwOXq Request) {
            return base.Channel.CreatePickUpAsync(Request);
        }
        
        public System.Threading.Tasks.Task<ResponseOfExportRequestExportpMtQ0fwN> InsertExportAsync(RequestOfExportRequestHUsxwOXq Request) {
            return base.Channel.InsertExportAsync(Request);
        }
        
        public System.Threading.Tasks.Task<ResponseOfOrderRequestOrderpMtQ0fwN> InsertOrderAsync(RequestOfOrderRequestHUsxwOXq Request) {
            return base.Channel.InsertOrderAsync(Request);
        }
        
        public System.Threading.Tasks.Task<ResponseOfRangeRequestRangepMtQ0fwN> AssignRangeAsync(RequestOfRangeRequestHUsxwOXq Request) {
            return base.Channel.AssignRangeAsync(Request);
        }
        
        public System.Threading.Tasks.Task<HealhtyResponse> IsHealthyAsync(string AdminToken) {
            return base.Channel.IsHealthyAsync(AdminToken);
        }
        
        public System.Threading.Tasks.Task<Currency[]> GetCurrenciesAsync() {
            return base.Channel.GetCurrenciesAsync();
        }
        
        public System.Threading.Tasks.Task<ResponseOfLabelRequestLabelResponsepMtQ0fwN> GetLabelAsync(RequestOfLabelRequestHUsxwOXq Request) {
            return base.Channel.GetLabelAsync(Request);
        }
        
        public System.Threading.Tasks.Task<ResponseOfShipmentRequestArrayOfShipmentResponsepMtQ0fwN> ListOfShipmentsAsync(RequestOfShipmentRequestHUsxwOXq Request) {
            return base.Channel.ListOfShipmentsAsync(Request);
        }
        
        public System.Threading.Tasks.Task<ResponseOfShipmentStatusRequestArrayOfShipmentStatusResponsepMtQ0fwN> ShipmentStatusAsync(RequestOfShipmentStatusRequestHUsxwOXq Request) {
            return base.Channel.ShipmentStatusAsync(Request);
        }
        
        public System.Threading.Tasks.Task<ResponseOfPickupListRequestPickupListResponsepMtQ0fwN> GetPickupListAsync(RequestOfPickupListRequestHUsxwOXq Request) {
            return base.Channel.GetPickupListAsync(Request);
        }
        
        public System.Threading.Tasks.Task<ResponseOfDeleteShipmentRequestDeleteShipmentResponsepMtQ0fwN> DeleteShipmentAsync(RequestOfDeleteShipmentRequestHUsxwOXq Request) {
            return base.Channel.DeleteShipmentAsync(Request);
        }
        
        public System.Threading.Tasks.Task<ResponseOfRangeDetailRequestRangeDetailResponsepMtQ0fwN> RangeDetailAsync(RequestOfRangeDetailRequestHUsxwOXq Request) {
            return base.Channel.RangeDetailAsync(Request);
        }
        
        public System.Threading.Tasks.Task<ResponseOfPickupInfoRequestPickupInfoResponsepMtQ0fwN> PickupInfoAsync(RequestOfPickupInfoRequestHUsxwOXq Request) {
            return base.Channel.PickupInfoAsync(Request);
        }
        
        public virtual System.Threading.Tasks.Task OpenAsync() {
            return System.Threading.Tasks.Task.Factory.FromAsync(((System.ServiceModel.ICommunicationObject)(this)).BeginOpen(null, null), new System.Action<System.IAsyncResult>(((System.ServiceModel.ICommunicationObject)(this)).EndOpen));
        }
        
        private static System.ServiceModel.Channels.Binding GetBindingForEndpoint(EndpointConfiguration endpointConfiguration) {
            if ((endpointConfiguration == EndpointConfiguration.BasicHttpBinding_IGService)) {
                System.ServiceModel.BasicHttpBinding result = new System.ServiceModel.BasicHttpBinding();
                result.MaxBufferSize = int.MaxValue;
                result.ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max;
                result.MaxReceivedMessageSize = 2147483647;
                result.AllowCookies = true;
                result.Security.Mode = System.ServiceModel.BasicHttpSecurityMode.Transport;
                return result;
            }
            throw new System.InvalidOperationException(string.Format("Could not find endpoint with name \'{0}\'.", endpointConfiguration));
        }
        
        private static System.ServiceModel.EndpointAddress GetEndpointAddress(EndpointConfiguration endpointConfiguration) {
            if ((endpointConfiguration == EndpointConfiguration.BasicHttpBinding_IGService)) {
                return new System.ServiceModel.EndpointAddress("https://gservice.geis.cz/GService.svc");
            }
            throw new System.InvalidOperationException(string.Format("Could not find endpoint with name \'{0}\'.", endpointConfiguration));
        }
        
        private static System.ServiceModel.Channels.Binding GetDefaultBinding() {
            return GServiceClient.GetBindingForEndpoint(EndpointConfiguration.BasicHttpBinding_IGService);
        }
        
        private static System.ServiceModel.EndpointAddress GetDefaultEndpointAddress() {
            return GServiceClient.GetEndpointAddress(EndpointConfiguration.BasicHttpBinding_IGService);
        }
        
        public enum EndpointConfiguration {
            
            BasicHttpBinding_IGService,
        }
    }
}
