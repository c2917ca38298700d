namespace PacketaSoapService {
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
    public class PacketeryClient : System.ServiceModel.ClientBase<Packetery>, Packetery {
        
        public PacketeryClient() : 
                base(PacketeryClient.GetDefaultBinding(), PacketeryClient.GetDefaultEndpointAddress()) {
            this.Endpoint.Name = EndpointConfiguration.PacketeryPort.ToString();
        }
        
        public PacketeryClient(EndpointConfiguration endpointConfiguration) : 
                base(PacketeryClient.GetBindingForEndpoint(endpointConfiguration), PacketeryClient.GetEndpointAddress(endpointConfiguration)) {
            this.Endpoint.Name = endpointConfiguration.ToString();
        }
        
        public PacketeryClient(EndpointConfiguration endpointConfiguration, string remoteAddress) : 
                base(PacketeryClient.GetBindingForEndpoint(endpointConfiguration), new System.ServiceModel.EndpointAddress(remoteAddress)) {
            this.Endpoint.Name = endpointConfiguration.ToString();
        }
        
        public PacketeryClient(EndpointConfiguration endpointConfiguration, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(PacketeryClient.GetBindingForEndpoint(endpointConfiguration), remoteAddress) {
            this.Endpoint.Name = endpointConfiguration.ToString();
        }
        
        public PacketeryClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<packetAttributesValidResponse> Packetery.packetAttributesValidAsync(packetAttributesValidRequest request) {
            return base.Channel.packetAttributesValidAsync(request);
        }
        
        public System.Threading.Tasks.Task<packetAttributesValidResponse> packetAttributesValidAsync(string apiPassword, PacketAttributes attributes) {
            packetAttributesValidRequest inValue = new packetAttributesValidRequest();
            inValue.apiPassword = apiPassword;
            inValue.attributes = attributes;
            return ((Packetery)(this)).packetAttributesValidAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<packetClaimAttributesValidResponse> Packetery.packetClaimAttributesValidAsync(packetClaimAttributesValidRequest request) {
            return base.Channel.packetClaimAttributesValidAsync(request);
        }
        
        public System.Threading.Tasks.Task<packetClaimAttributesValidResponse> packetClaimAttributesValidAsync(string apiPassword, ClaimAttributes claimAttributes) {
            packetClaimAttributesValidRequest inValue = new packetClaimAttributesValidRequest();
            inValue.apiPassword = apiPassword;
            inValue.claimAttributes = claimAttributes;
            return ((Packetery)(this)).packetClaimAttributesValidAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<createPacketResponse> Packetery.createPacketAsync(createPacketRequest request) {
            return base.Channel.createPacketAsync(request);
        }
        
        public System.Threading.Tasks.Task<createPacketResponse> createPacketAsync(string apiPassword, PacketAttributes attributes) {
            createPacketRequest inValue = new createPacketRequest();
            inValue.apiPassword = apiPassword;
            inValue.attributes = attributes;
            return ((Packetery)(this)).createPacketAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<cancelPacketResponse> Packetery.cancelPacketAsync(cancelPacketRequest request) {
            return base.Channel.cancelPacketAsync(request);
        }
        
        public System.Threading.Tasks.Task<cancelPacketResponse> cancelPacketAsync(string apiPassword, string packetId) {
            cancelPacketRequest inValue = new cancelPacketRequest();
            inValue.apiPassword = apiPassword;
            inValue.packetId = packetId;
            return ((Packetery)(this)).cancelPacketAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<createPacketsResponse> Packetery.createPacketsAsync(createPacketsRequest request) {
            return base.Channel.createPacketsAsync(request);
        }
        
        public System.Threading.Tasks.Task<createPacketsResponse> createPacketsAsync(string apiPassword, PacketAttributes[] packets, bool transaction) {
            createPacketsRequest inValue = new createPacketsRequest();
            inValue.apiPassword = apiPassword;
            inValue.packets = packets;
            inValue.transaction = transaction;
            return ((Packetery)(this)).createPacketsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<createPacketsB2BResponse> Packetery.createPacketsB2BAsync(createPacketsB2BRequest request) {
            return base.Channel.createPacketsB2BAsync(request);
        }
        
        public System.Threading.Tasks.Task<createPacketsB2BResponse> createPacketsB2BAsync(string apiPassword, PacketB2BAttributes packetB2BAttributes) {
            createPacketsB2BRequest inValue = new createPacketsB2BRequest();
            inValue.apiPassword = apiPassword;
            inValue.packetB2BAttributes = packetB2BAttributes;
            return ((Packetery)(this)).createPacketsB2BAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<createPacketClaimResponse> Packetery.createPacketClaimAsync(createPacketClaimRequest request) {
            return base.Channel.createPacketClaimAsync(request);
        }
        
        public System.Threading.Tasks.Task<createPacketClaimResponse> createPacketClaimAsync(string apiPassword, ClaimAttributes claimAttributes) {
            createPacketClaimRequest inValue = new createPacketClaimRequest();
            inValue.apiPassword = apiPassword;
            inValue.claimAttributes = claimAttributes;
            return ((Packetery)(this)).createPacketClaimAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<createPacketClaimWithPasswordResponse> Packetery.createPacketClaimWithPasswordAsync(createPacketClaimWithPasswordRequest request) {
            return base.Channel.createPacketClaimWithPasswordAsync(request);
        }
        
        public System.Threading.Tasks.Task<createPacketClaimWithPasswordResponse> createPacketClaimWithPasswordAsync(string apiPassword, ClaimWithPasswordAttributes claimWithPasswordAttributes) {
            createPacketClaimWithPasswordRequest inValue = new createPacketClaimWithPasswordRequest();
            inValue.apiPassword = apiPassword;
            inValue.claimWithPasswordAttributes = claimWithPasswordAttributes;
            return ((Packetery)(this)).createPacketClaimWithPasswordAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<createShipmentResponse> Packetery.createShipmentAsync(createShipmentRequest request) {
            return base.Channel.createShipmentAsync(request);
        }
        
        public System.Threading.Tasks.Task<createShipmentResponse> createShipmentAsync(string apiPassword, string[] packetIds, string customBarcode) {
            createShipmentRequest inValue = new createShipmentRequest();
            inValue.apiPassword = apiPassword;
            inValue.packetIds = packetIds;
            inValue.customBarcode = customBarcode;
            return ((Packetery)(this)).createShipmentAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<shipmentPacketsResponse> Packetery.shipmentPacketsAsync(shipmentPacketsRequest request) {
            return base.Channel.shipmentPacketsAsync(request);
        }
        
        public System.Threading.Tasks.Task<shipmentPacketsResponse> shipmentPacketsAsync(string apiPassword, string shipmentId) {
            shipmentPacketsRequest inValue = new shipmentPacketsRequest();
            inValue.apiPassword = apiPassword;
            inValue.shipmentId = shipmentId;
            return ((Packetery)(this)).shipmentPacketsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<packetStatusResponse> Packetery.packetStatusAsync(packetStatusRequest request) {
            return base.Channel.packetStatusAsync(request);
        }
        
        public System.Threading.Tasks.Task<packetStatusResponse> packetStatusAsync(string apiPassword, string packetId) {
            packetStatusRequest inValue = new packetStatusRequest();
            inValue.apiPassword = apiPassword;
            inValue.packetId = packetId;
            return ((Packetery)(this)).packetStatusAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<packetTrackingResponse> Packetery.packetTrackingAsync(packetTrackingRequest request) {
            return base.Channel.packetTrackingAsync(request);
        }
        
        public System.Threading.Tasks.Task<packetTrackingResponse> packetTrackingAsync(string apiPassword, string packetId) {
            packetTrackingRequest inValue = new packetTrackingRequest();
            inValue.apiPassword = apiPassword;
            inValue.packetId = packetId;
            return ((Packetery)(this)).packetTrackingAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<packetCourierTrackingResponse> Packetery.packetCourierTrackingAsync(packetCourierTrackingRequest request) {
            return base.Channel.packetCourierTrackingAsync(request);
        }
        
        public System.Threading.Tasks.Task<packetCourierTrackingResponse> packetCourierTrackingAsync(string apiPassword, string packetId) {
            packetCourierTrackingRequest inValue = new packetCourierTrackingRequest();
            inValue.apiPassword = apiPassword;
            inValue.packetId = packetId;
            return ((Packetery)(this)).packetCourierTrackingAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<packetGetStoredUntilResponse> Packetery.packetGetStoredUntilAsync(packetGetStoredUntilRequest request) {
            return base.Channel.packetGetStoredUntilAsync(request);
        }
        
        public System.Threading.Tasks.Task<packetGetStoredUntilResponse> packetGetStoredUntilAsync(string apiPassword, string packetId) {
            packetGetStoredUntilRequest inValue = new packetGetStoredUntilRequest();
            inValue.apiPassword = apiPassword;
            inValue.packetId = packetId;
            return ((Packetery)(this)).packetGetStoredUntilAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<packetSetStoredUntilResponse> Packetery.packetSetStoredUntilAsync(packetSetStoredUntilRequest request) {
            return base.Channel.packetSetStoredUntilAsync(request);
        }
        
        public System.Threading.Tasks.Task<packetSetStoredUntilResponse> packetSetStoredUntilAsync(string apiPassword, string packetId, System.DateTime date) {
            packetSetStoredUntilRequest inValue = new packetSetStoredUntilRequest();
            inValue.apiPassword = apiPassword;
            inValue.packetId = packetId;
            inValue.date = date;
            return ((Packetery)(this)).packetSetStoredUntilAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<barcodePngResponse> Packetery.barcodePngAsync(barcodePngRequest request) {
            return base.Channel.barcodePngAsync(request);
        }
        
        public System.Threading.Tasks.Task<barcodePngResponse> barcodePngAsync(string apiPassword, string barcode) {
            barcodePngRequest inValue = new barcodePngRequest();
            inValue.apiPassword = apiPassword;
            inValue.barcode = barcode;
            return ((Packetery)(this)).barcodePngAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<packetLabelPdfResponse> Packetery.packetLabelPdfAsync(packetLabelPdfRequest request) {
            return base.Channel.packetLabelPdfAsync(request);
        }
        
        public System.Threading.Tasks.Task<packetLabelPdfResponse> packetLabelPdfAsync(string apiPassword, string packetId, string format, uint offset) {
            packetLabelPdfRequest inValue = new packetLabelPdfRequest();
            inValue.apiPassword = apiPassword;
            inValue.packetId = packetId;
            inValue.format = format;
            inValue.offset = offset;
            return ((Packetery)(this)).packetLabelPdfAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<packetsLabelsPdfResponse> Packetery.packetsLabelsPdfAsync(packetsLabelsPdfRequest request) {
            return base.Channel.packetsLabelsPdfAsync(request);
        }
        
        public System.Threading.Tasks.Task<packetsLabelsPdfResponse> packetsLabelsPdfAsync(string apiPassword, string[] packetIds, string format, uint offset) {
            packetsLabelsPdfRequest inValue = new packetsLabelsPdfRequest();
            inValue.apiPassword = apiPassword;
            inValue.packetIds = packetIds;
            inValue.format = format;
            inValue.offset = offset;
            return ((Packetery)(this)).packetsLabelsPdfAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<packetLabelZplResponse> Packetery.packetLabelZplAsync(packetLabelZplRequest request) {
            return base.Channel.packetLabelZplAsync(request);
        }
        
        public System.Threading.Tasks.Task<packetLabelZplResponse> packetLabelZplAsync(string apiPassword, string packetId, uint dpi) {
            packetLabelZplRequest inValue = new packetLabelZplRequest();
            inValue.apiPassword = apiPassword;
            inValue.packetId = packetId;
            inValue.dpi = dpi;
            return ((Packetery)(this)).packetLabelZplAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<setCountryStatusResponse> Packetery.setCountryStatusAsync(setCountryStatusRequest request) {
            return base.Channel.setCountryStatusAsync(request);
        }
        
        public System.Threading.Tasks.Task<setCountryStatusResponse> setCountryStatusAsync(string apiPassword, string country, string status) {
            setCountryStatusRequest inValue = new setCountryStatusRequest();
            inValue.apiPassword = apiPassword;
            inValue.country = country;
            inValue.status = status;
            return ((Packetery)(this)).setCountryStatusAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<setBranchStatusResponse> Packetery.setBranchStatusAsync(setBranchStatusRequest request) {
            return base.Channel.setBranchStatusAsync(request);
        }
        
        public System.Threading.Tasks.Task<setBranchStatusResponse> setBranchStatusAsync(string apiPassword, uint id, string status) {
            setBranchStatusRequest inValue = new setBranchStatusRequest();
            inValue.apiPassword = apiPassword;
            inValue.id = id;
            inValue.status = status;
            return ((Packetery)(this)).setBranchStatusAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<packetCourierNumberResponse> Packetery.packetCourierNumberAsync(packetCourierNumberRequest request) {
            return base.Channel.packetCourierNumberAsync(request);
        }
        
        public System.Threading.Tasks.Task<packetCourierNumberResponse> packetCourierNumberAsync(string apiPassword, string packetId) {
            packetCourierNumberRequest inValue = new packetCourierNumberRequest();
            inValue.apiPassword = apiPassword;
            inValue.packetId = packetId;
            return ((Packetery)(this)).packetCourierNumberAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<packetCourierNumberV2Response> Packetery.packetCourierNumberV2Async(packetCourierNumberV2Request request) {
            return base.Channel.packetCourierNumberV2Async(request);
        }
        
        public System.Threading.Tasks.Task<packetCourierNumberV2Response> packetCourierNumberV2Async(string apiPassword, string packetId) {
            packetCourierNumberV2Request inValue = new packetCourierNumberV2Request();
            inValue.apiPassword = apiPassword;
            inValue.packetId = packetId;
            return ((Packetery)(this)).packetCourierNumberV2Async(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<packetCourierBarcodeResponse> Packetery.packetCourierBarcodeAsync(packetCourierBarcodeRequest request) {
            return base.Channel.packetCourierBarcodeAsync(request);
        }
        
        public System.Threading.Tasks.Task<packetCourierBarcodeResponse> packetCourierBarcodeAsync(string apiPassword, string packetId, string courierNumber) {
            packetCourierBarcodeRequest inValue = new packetCourierBarcodeRequest();
            inValue.apiPassword = apiPassword;
            inValue.packetId = packetId;
            inValue.courierNumber = courierNumber;
            return ((Packetery)(this)).packetCourierBarcodeAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<packetCourierLabelPngResponse> Packetery.packetCourierLabelPngAsync(packetCourierLabelPngRequest request) {
            return base.Channel.packetCourierLabelPngAsync(request);
        }
        
        public System.Threading.Tasks.Task<packetCourierLabelPngResponse> packetCourierLabelPngAsync(string apiPassword, string packetId, string courierNumber) {
            packetCourierLabelPngRequest inValue = new packetCourierLabelPngRequest();
            inValue.apiPassword = apiPassword;
            inValue.packetId = packetId;
            inValue.courierNumber = courierNumber;
            return ((Packetery)(this)).packetCourierLabelPngAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<packetCourierLabelPdfResponse> Packetery.packetCourierLabelPdfAsync(packetCourierLabelPdfRequest request) {
            return base.Channel.packetCourierLabelPdfAsync(request);
        }
        
        public System.Threading.Tasks.Task<packetCourierLabelPdfResponse> packetCourierLabelPdfAsync(string apiPassword, string packetId, string courierNumber) {
            packetCourierLabelPdfRequest inValue = new packetCourierLabelPdfRequest();
            inValue.apiPassword = apiPassword;
            inValue.packetId = packetId;
            inValue.courierNumber = courierNumber;
            return ((Packetery)(this)).packetCourierLabelPdfAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<packetsCourierLabelsPdfResponse> Packetery.packetsCourierLabelsPdfAsync(packetsCourierLabelsPdfRequest request) {
            return base.Channel.packetsCourierLabelsPdfAsync(request);
        }
        
        public System.Threading.Tasks.Task<packetsCourierLabelsPdfResponse> packetsCourierLabelsPdfAsync(string apiPassword, PacketIdWithCourierNumber[] packetIdsWithCourierNumbers, uint offset, string format) {
            packetsCourierLabelsPdfRequest inValue = new packetsCourierLabelsPdfRequest();
            inValue.apiPassword = apiPassword;
            inValue.packetIdsWithCourierNumbers = packetIdsWithCourierNumbers;
            inValue.offset = offset;
            inValue.format = format;
            return ((Packetery)(this)).packetsCourierLabelsPdfAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<packetCourierLabelZplResponse> Packetery.packetCourierLabelZplAsync(packetCourierLabelZplRequest request) {
            return base.Channel.packetCourierLabelZplAsync(request);
        }
        
        public System.Threading.Tasks.Task<packetCourierLabelZplResponse> packetCourierLabelZplAsync(string apiPassword, string packetId, string courierNumber, uint dpi) {
            packetCourierLabelZplRequest inValue = new packetCourierLabelZplRequest();
            inValue.apiPassword = apiPassword;
            inValue.packetId = packetId;
            inValue.courierNumber = courierNumber;
            inValue.dpi = dpi;
            return ((Packetery)(this)).packetCourierLabelZplAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<packetCourierConfirmResponse> Packetery.packetCourierConfirmAsync(packetCourierConfirmRequest request) {
            return base.Channel.packetCourierConfirmAsync(request);
        }
        
        public System.Threading.Tasks.Task<packetCourierConfirmResponse> packetCourierConfirmAsync(string apiPassword, string packetId, string courierNumber) {
            packetCourierConfirmRequest inValue = new packetCourierConfirmRequest();
            inValue.apiPassword = apiPassword;
            inValue.packetId = packetId;
            inValue.courierNumber = courierNumber;
            return ((Packetery)(this)).packetCourierConfirmAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<senderGetReturnStringResponse> Packetery.senderGetReturnStringAsync(senderGetReturnStringRequest request) {
            return base.Channel.senderGetReturnStringAsync(request);
        }
        
        public System.Threading.Tasks.Task<senderGetReturnStringResponse> senderGetReturnStringAsync(string apiPassword, string sender) {
            senderGetReturnStringRequest inValue = new senderGetReturnStringRequest();
            inValue.apiPassword = apiPassword;
            inValue.sender = sender;
            return ((Packetery)(this)).senderGetReturnStringAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<senderGetReturnRoutingResponse> Packetery.senderGetReturnRoutingAsync(senderGetReturnRoutingRequest request) {
            return base.Channel.senderGetReturnRoutingAsync(request);
        }
        
        public System.Threading.Tasks.Task<senderGetReturnRoutingResponse> senderGetReturnRoutingAsync(string apiPassword, string sender) {
            senderGetReturnRoutingRequest inValue = new senderGetReturnRoutingRequest();
            inValue.apiPassword = apiPassword;
            inValue.sender = sender;
            return ((Packetery)(this)).senderGetReturnRoutingAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<adviseBranchResponse> Packetery.adviseBranchAsync(adviseBranchRequest request) {
            return base.Channel.adviseBranchAsync(request);
        }
        
        public System.Threading.Tasks.Task<adviseBranchResponse> adviseBranchAsync(string apiPassword, string email, string phone, uint addressId) {
            adviseBranchRequest inValue = new adviseBranchRequest();
            inValue.apiPassword = apiPassword;
            inValue.email = email;
            inValue.phone = phone;
            inValue.addressId = addressId;
            return ((Packetery)(this)).adviseBranchAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<packetCodResponse> Packetery.packetCodAsync(packetCodRequest request) {
            return base.Channel.packetCodAsync(request);
        }
        
        public System.Threading.Tasks.Task<packetCodResponse> packetCodAsync(string apiPassword, string packetId) {
            packetCodRequest inValue = new packetCodRequest();
            inValue.apiPassword = apiPassword;
            inValue.packetId = packetId;
            return ((Packetery)(this)).packetCodAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<updatePacketResponse> Packetery.updatePacketAsync(updatePacketRequest request) {
            return base.Channel.updatePacketAsync(request);
        }
        
        public System.Threading.Tasks.Task<updatePacketResponse> updatePacketAsync(string apiPassword, string packetId, UpdatePacketAttributes updateAttributes) {
            updatePacketRequest inValue = new updatePacketRequest();
            inValue.apiPassword = apiPassword;
            inValue.packetId = packetId;
            inValue.updateAttributes = updateAttributes;
            return ((Packetery)(this)).updatePacketAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<getConsignmentPasswordResponse> Packetery.getConsignmentPasswordAsync(getConsignmentPasswordRequest request) {
            return base.Channel.getConsignmentPasswordAsync(request);
        }
        
        public System.Threading.Tasks.Task<getConsignmentPasswordResponse> getConsignmentPasswordAsync(string apiPassword, PacketConsignerAttributes packetConsignerAttributes) {
            getConsignmentPasswordRequest inValue = new getConsignmentPasswordRequest();
            inValue.apiPassword = apiPassword;
            inValue.packetConsignerAttributes = packetConsignerAttributes;
            return ((Packetery)(this)).getConsignmentPasswordAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<createStorageFileResponse> Packetery.createStorageFileAsync(createStorageFileRequest request) {
            return base.Channel.createStorageFileAsync(request);
        }
        
        public System.Threading.Tasks.Task<createStorageFileResponse> createStorageFileAsync(string apiPassword, StorageFileAttributes storageFileAttributes) {
            createStorageFileRequest inValue = new createStorageFileRequest();
            inValue.apiPassword = apiPassword;
            inValue.storageFileAttributes = storageFileAttributes;
            return ((Packetery)(this)).createStorageFileAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<listStorageFileResponse> Packetery.listStorageFileAsync(listStorageFileRequest request) {
            return base.Channel.listStorageFileAsync(request);
        }
        
        public System.Threading.Tasks.Task<listStorageFileResponse> listStorageFileAsync(string apiPassword, ListStorageFileAttributes listStorageFileAttributes) {
            listStorageFileRequest inValue = new listStorageFileRequest();
            inValue.apiPassword = apiPassword;
            inValue.listStorageFileAttributes = listStorageFileAttributes;
            return ((Packetery)(this)).listStorageFileAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<packetInfoResponse> Packetery.packetInfoAsync(packetInfoRequest request) {
            return base.Channel.packetInfoAsync(request);
        }
        
        public System.Threading.Tasks.Task<packetInfoResponse> packetInfoAsync(string apiPassword, string packetId) {
            packetInfoRequest inValue = new packetInfoRequest();
            inValue.apiPassword = apiPassword;
            inValue.packetId = packetId;
            return ((Packetery)(this)).packetInfoAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<courierPickupOptionsResponse> Packetery.courierPickupOptionsAsync(courierPickupOptionsRequest request) {
            return base.Channel.courierPickupOptionsAsync(request);
        }
        
        public System.Threading.Tasks.Task<courierPickupOptionsResponse> courierPickupOptionsAsync(string apiPassword, string eshop, uint addressId, PickupAddressOptions pickupAddress, PickupDate pickupDate) {
            courierPickupOptionsRequest inValue = new courierPickupOptionsRequest();
            inValue.apiPassword = apiPassword;
            inValue.eshop = eshop;
            inValue.addressId = addressId;
            inValue.pickupAddress = pickupAddress;
            inValue.pickupDate = pickupDate;
            return ((Packetery)(this)).courierPickupOptionsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<createCourierPickupResponse> Packetery.createCourierPickupAsync(createCourierPickupRequest request) {
            return base.Channel.createCourierPickupAsync(request);
        }
        
        public System.Threading.Tasks.Task<createCourierPickupResponse> createCourierPickupAsync(string apiPassword, string eshop, uint addressId, PickupAddress pickupAddress, PickupDate pickupDate, string[] packetIds, string note) {
            createCourierPickupRequest inValue = new createCourierPickupRequest();
            inValue.apiPassword = apiPassword;
            inValue.eshop = eshop;
            inValue.addressId = addressId;
            inValue.pickupAddress = pickupAddress;
            inValue.pickupDate = pickupDate;
            inValue.packetIds = packetIds;
            inValue.note = note;
            return ((Packetery)(this)).createCourierPickupAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<cancelCourierPickupResponse> Packetery.cancelCourierPickupAsync(cancelCourierPickupRequest request) {
            return base.Channel.cancelCourierPickupAsync(request);
        }
        
        public System.Threading.Tasks.Task<cancelCourierPickupResponse> cancelCourierPickupAsync(string apiPassword, string pickupId) {
            cancelCourierPickupRequest inValue = new cancelCourierPickupRequest();
            inValue.apiPassword = apiPassword;
            inValue.pickupId = pickupId;
            return ((Packetery)(this)).cancelCourierPickupAsync(inValue);
        }
        
        public virtual System.Threading.Tasks.Task OpenAsync() {
            return System.Threading.Tasks.Task.Factory.FromAsync(((System.ServiceModel.ICommunicationObject)(this)).BeginOpen(null, null), new System.Action<System.IAsyncResult>(((System.ServiceModel.ICommunicationObject)(this)).EndOpen));
        }
        
        private static System.ServiceModel.Channels.Binding GetBindingForEndpoint(EndpointConfiguration endpointConfiguration) {
            if ((endpointConfiguration == EndpointConfiguration.PacketeryPort)) {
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
            if ((endpointConfiguration == EndpointConfiguration.PacketeryPort)) {
                return new System.ServiceModel.EndpointAddress("https://www.zasilkovna.cz/api/soap");
            }
            throw new System.InvalidOperationException(string.Format("Could not find endpoint with name \'{0}\'.", endpointConfiguration));
        }
        
        private static System.ServiceModel.Channels.Binding GetDefaultBinding() {
            return PacketeryClient.GetBindingForEndpoint(EndpointConfiguration.PacketeryPort);
        }
        
        private static System.ServiceModel.EndpointAddress GetDefaultEndpointAddress() {
            return PacketeryClient.GetEndpointAddress(EndpointConfiguration.PacketeryPort);
        }
        
        public enum EndpointConfiguration {
            
            PacketeryPort,
        }
    }
}
