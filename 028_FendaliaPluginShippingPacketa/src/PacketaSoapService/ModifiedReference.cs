namespace PacketaSoapService {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.zasilkovna.cz/api/soap.wsdl")]
    public class PacketIdWithCourierNumber {
        
        private string packetIdField;
        
        private string courierNumberField;
        
        public string packetId {
            get {
                return this.packetIdField;
            }
            set {
                this.packetIdField = value;
            }
        }
        
        public string courierNumber {
            get {
                return this.courierNumberField;
            }
            set {
                this.courierNumberField = value;
            }
        }
    }
    

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="barcodePng", WrapperNamespace="http://www.zasilkovna.cz/api/soap.wsdl2", IsWrapped=true)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class barcodePngRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public string apiPassword;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=1)]
        public string barcode;
        
        public barcodePngRequest() {
        }
        
        public barcodePngRequest(string apiPassword, string barcode) {
            this.apiPassword = apiPassword;
            this.barcode = barcode;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="barcodePngResponse", WrapperNamespace="http://www.zasilkovna.cz/api/soap.wsdl", IsWrapped=true)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class barcodePngResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
        public byte[] barcodePngResponseResult;
        
        public barcodePngResponse() {
        }
        
        public barcodePngResponse(byte[] barcodePngResponseResult) {
            this.barcodePngResponseResult = barcodePngResponseResult;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="packetLabelPdf", WrapperNamespace="http://www.zasilkovna.cz/api/soap.wsdl2", IsWrapped=true)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class packetLabelPdfRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public string apiPassword;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=1)]
        public string packetId;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=2)]
        public string format;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=3)]
        public uint offset;
        
        public packetLabelPdfRequest() {
        }
        
        public packetLabelPdfRequest(string apiPassword, string packetId, string format, uint offset) {
            this.apiPassword = apiPassword;
            this.packetId = packetId;
            this.format = format;
            this.offset = offset;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="packetLabelPdfResponse", WrapperNamespace="http://www.zasilkovna.cz/api/soap.wsdl", IsWrapped=true)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class packetLabelPdfResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
        public byte[] packetLabelPdfResult;
        
        public packetLabelPdfResponse() {
        }
        
        public packetLabelPdfResponse(byte[] packetLabelPdfResult) {
            this.packetLabelPdfResult = packetLabelPdfResult;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="packetsLabelsPdf", WrapperNamespace="http://www.zasilkovna.cz/api/soap.wsdl2", IsWrapped=true)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class packetsLabelsPdfRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public string apiPassword;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=1)]
        [System.Xml.Serialization.XmlArrayAttribute()]
        [System.Xml.Serialization.XmlArrayItemAttribute("id", Namespace="http://www.zasilkovna.cz/api/soap.wsdl", IsNullable=false)]
        public string[] packetIds;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=2)]
        public string format;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=3)]
        public uint offset;
        
        public packetsLabelsPdfRequest() {
        }
        
        public packetsLabelsPdfRequest(string apiPassword, string[] packetIds, string format, uint offset) {
            this.apiPassword = apiPassword;
            this.packetIds = packetIds;
            this.format = format;
            this.offset = offset;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="packetsLabelsPdfResponse", WrapperNamespace="http://www.zasilkovna.cz/api/soap.wsdl", IsWrapped=true)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class packetsLabelsPdfResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
        public byte[] packetsLabelsPdfResult;
        
        public packetsLabelsPdfResponse() {
        }
        
        public packetsLabelsPdfResponse(byte[] packetsLabelsPdfResult) {
            this.packetsLabelsPdfResult = packetsLabelsPdfResult;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="packetLabelZpl", WrapperNamespace="http://www.zasilkovna.cz/api/soap.wsdl2", IsWrapped=true)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class packetLabelZplRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public string apiPassword;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=1)]
        public string packetId;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=2)]
        public uint dpi;
        
        public packetLabelZplRequest() {
        }
        
        public packetLabelZplRequest(string apiPassword, string packetId, uint dpi) {
            this.apiPassword = apiPassword;
            this.packetId = packetId;
            this.dpi = dpi;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="packetLabelZplResponse", WrapperNamespace="http://www.zasilkovna.cz/api/soap.wsdl", IsWrapped=true)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class packetLabelZplResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public string packetLabelZplResult;
        
        public packetLabelZplResponse() {
        }
        
        public packetLabelZplResponse(string packetLabelZplResult) {
            this.packetLabelZplResult = packetLabelZplResult;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="setCountryStatus", WrapperNamespace="http://www.zasilkovna.cz/api/soap.wsdl2", IsWrapped=true)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class setCountryStatusRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public string apiPassword;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=1)]
        public string country;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=2)]
        public string status;
        
        public setCountryStatusRequest() {
        }
        
        public setCountryStatusRequest(string apiPassword, string country, string status) {
            this.apiPassword = apiPassword;
            this.country = country;
            this.status = status;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="setCountryStatusResponse", WrapperNamespace="http://www.zasilkovna.cz/api/soap.wsdl", IsWrapped=true)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class setCountryStatusResponse {
        
        public setCountryStatusResponse() {
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="setBranchStatus", WrapperNamespace="http://www.zasilkovna.cz/api/soap.wsdl2", IsWrapped=true)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class setBranchStatusRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public string apiPassword;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=1)]
        public uint id;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=2)]
        public string status;
        
        public setBranchStatusRequest() {
        }
        
        public setBranchStatusRequest(string apiPassword, uint id, string status) {
            this.apiPassword = apiPassword;
            this.id = id;
            this.status = status;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="setBranchStatusResponse", WrapperNamespace="http://www.zasilkovna.cz/api/soap.wsdl", IsWrapped=true)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class setBranchStatusResponse {
        
        public setBranchStatusResponse() {
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="packetCourierNumber", WrapperNamespace="http://www.zasilkovna.cz/api/soap.wsdl2", IsWrapped=true)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class packetCourierNumberRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public string apiPassword;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=1)]
        public string packetId;
        
        public packetCourierNumberRequest() {
        }
        
        public packetCourierNumberRequest(string apiPassword, string packetId) {
            this.apiPassword = apiPassword;
            this.packetId = packetId;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="packetCourierNumberResponse", WrapperNamespace="http://www.zasilkovna.cz/api/soap.wsdl", IsWrapped=true)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class packetCourierNumberResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public string packetCourierNumberResult;
        
        public packetCourierNumberResponse() {
        }
        
        public packetCourierNumberResponse(string packetCourierNumberResult) {
            this.packetCourierNumberResult = packetCourierNumberResult;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.zasilkovna.cz/api/soap.wsdl")]
    public class packetCourierNumberV2Result {
        
        private string courierNumberField;
        
        private string carrierIdField;
        
        private string carrierNameField;
        
        public string courierNumber {
            get {
                return this.courierNumberField;
            }
            set {
                this.courierNumberField = value;
            }
        }
        
        public string carrierId {
            get {
                return this.carrierIdField;
            }
            set {
                this.carrierIdField = value;
            }
        }
        
        public string carrierName {
            get {
                return this.carrierNameField;
            }
            set {
                this.carrierNameField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="packetCourierNumberV2", WrapperNamespace="http://www.zasilkovna.cz/api/soap.wsdl2", IsWrapped=true)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class packetCourierNumberV2Request {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public string apiPassword;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=1)]
        public string packetId;
        
        public packetCourierNumberV2Request() {
        }
        
        public packetCourierNumberV2Request(string apiPassword, string packetId) {
            this.apiPassword = apiPassword;
            this.packetId = packetId;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="packetCourierNumberV2Response", WrapperNamespace="http://www.zasilkovna.cz/api/soap.wsdl", IsWrapped=true)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class packetCourierNumberV2Response {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public packetCourierNumberV2Result packetCourierNumberV2Result;
        
        public packetCourierNumberV2Response() {
        }
        
        public packetCourierNumberV2Response(packetCourierNumberV2Result packetCourierNumberV2Result) {
            this.packetCourierNumberV2Result = packetCourierNumberV2Result;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="packetCourierBarcode", WrapperNamespace="http://www.zasilkovna.cz/api/soap.wsdl2", IsWrapped=true)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class packetCourierBarcodeRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public string apiPassword;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=1)]
        public string packetId;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=2)]
        public string courierNumber;
        
        public packetCourierBarcodeRequest() {
        }
        
        public packetCourierBarcodeRequest(string apiPassword, string packetId, string courierNumber) {
            this.apiPassword = apiPassword;
            this.packetId = packetId;
            this.courierNumber = courierNumber;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="packetCourierBarcodeResponse", WrapperNamespace="http://www.zasilkovna.cz/api/soap.wsdl", IsWrapped=true)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class packetCourierBarcodeResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public string packetCourierBarcodeResult;
        
        public packetCourierBarcodeResponse() {
        }
        
        public packetCourierBarcodeResponse(string packetCourierBarcodeResult) {
            this.packetCourierBarcodeResult = packetCourierBarcodeResult;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="packetCourierLabelPng", WrapperNamespace="http://www.zasilkovna.cz/api/soap.wsdl2", IsWrapped=true)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class packetCourierLabelPngRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public string apiPassword;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=1)]
        public string packetId;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=2)]
        public string courierNumber;
        
        public packetCourierLabelPngRequest() {
        }
        
        public packetCourierLabelPngRequest(string apiPassword, string packetId, string courierNumber) {
            this.apiPassword = apiPassword;
            this.packetId = packetId;
            this.courierNumber = courierNumber;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="packetCourierLabelPngResponse", WrapperNamespace="http://www.zasilkovna.cz/api/soap.wsdl", IsWrapped=true)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class packetCourierLabelPngResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
        public byte[] packetCourierLabelPngResult;
        
        public packetCourierLabelPngResponse() {
        }
        
        public packetCourierLabelPngResponse(byte[] packetCourierLabelPngResult) {
            this.packetCourierLabelPngResult = packetCourierLabelPngResult;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="packetCourierLabelPdf", WrapperNamespace="http://www.zasilkovna.cz/api/soap.wsdl2", IsWrapped=true)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class packetCourierLabelPdfRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public string apiPassword;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=1)]
        public string packetId;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=2)]
        public string courierNumber;
        
        public packetCourierLabelPdfRequest() {
        }
        
        public packetCourierLabelPdfRequest(string apiPassword, string packetId, string courierNumber) {
            this.apiPassword = apiPassword;
            this.packetId = packetId;
            this.courierNumber = courierNumber;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="packetCourierLabelPdfResponse", WrapperNamespace="http://www.zasilkovna.cz/api/soap.wsdl", IsWrapped=true)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class packetCourierLabelPdfResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
        public byte[] packetCourierLabelPdfResult;
        
        public packetCourierLabelPdfResponse() {
        }
        
        public packetCourierLabelPdfResponse(byte[] packetCourierLabelPdfResult) {
            this.packetCourierLabelPdfResult = packetCourierLabelPdfResult;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="packetsCourierLabelsPdf", WrapperNamespace="http://www.zasilkovna.cz/api/soap.wsdl2", IsWrapped=true)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class packetsCourierLabelsPdfRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public string apiPassword;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=1)]
        [System.Xml.Serialization.XmlArrayAttribute()]
        [System.Xml.Serialization.XmlArrayItemAttribute("packetIdWithCourierNumber", Namespace="http://www.zasilkovna.cz/api/soap.wsdl", IsNullable=false)]
        public PacketIdWithCourierNumber[] packetIdsWithCourierNumbers;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=2)]
        public uint offset;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=3)]
        public string format;
        
        public packetsCourierLabelsPdfRequest() {
        }
        
        public packetsCourierLabelsPdfRequest(string apiPassword, PacketIdWithCourierNumber[] packetIdsWithCourierNumbers, uint offset, string format) {
            this.apiPassword = apiPassword;
            this.packetIdsWithCourierNumbers = packetIdsWithCourierNumbers;
            this.offset = offset;
            this.format = format;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="packetsCourierLabelsPdfResponse", WrapperNamespace="http://www.zasilkovna.cz/api/soap.wsdl", IsWrapped=true)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class packetsCourierLabelsPdfResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
        public byte[] packetsCourierLabelsPdfResult;
        
        public packetsCourierLabelsPdfResponse() {
        }
        
        public packetsCourierLabelsPdfResponse(byte[] packetsCourierLabelsPdfResult) {
            this.packetsCourierLabelsPdfResult = packetsCourierLabelsPdfResult;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="packetCourierLabelZpl", WrapperNamespace="http://www.zasilkovna.cz/api/soap.wsdl2", IsWrapped=true)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class packetCourierLabelZplRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public string apiPassword;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=1)]
        public string packetId;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=2)]
        public string courierNumber;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=3)]
        public uint dpi;
        
        public packetCourierLabelZplRequest() {
        }
        
        public packetCourierLabelZplRequest(string apiPassword, string packetId, string courierNumber, uint dpi) {
            this.apiPassword = apiPassword;
            this.packetId = packetId;
            this.courierNumber = courierNumber;
            this.dpi = dpi;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="packetCourierLabelZplResponse", WrapperNamespace="http://www.zasilkovna.cz/api/soap.wsdl", IsWrapped=true)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class packetCourierLabelZplResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public string packetCourierLabelZplResult;
        
        public packetCourierLabelZplResponse() {
        }
        
        public packetCourierLabelZplResponse(string packetCourierLabelZplResult) {
            this.packetCourierLabelZplResult = packetCourierLabelZplResult;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="packetCourierConfirm", WrapperNamespace="http://www.zasilkovna.cz/api/soap.wsdl2", IsWrapped=true)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class packetCourierConfirmRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public string apiPassword;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=1)]
        public string packetId;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=2)]
        public string courierNumber;
        
        public packetCourierConfirmRequest() {
        }
        
        public packetCourierConfirmRequest(string apiPassword, string packetId, string courierNumber) {
            this.apiPassword = apiPassword;
            this.packetId = packetId;
            this.courierNumber = courierNumber;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="packetCourierConfirmResponse", WrapperNamespace="http://www.zasilkovna.cz/api/soap.wsdl", IsWrapped=true)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class packetCourierConfirmResponse {
        
        public packetCourierConfirmResponse() {
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="senderGetReturnString", WrapperNamespace="http://www.zasilkovna.cz/api/soap.wsdl2", IsWrapped=true)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class senderGetReturnStringRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public string apiPassword;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=1)]
        public string sender;
        
        public senderGetReturnStringRequest() {
        }
        
        public senderGetReturnStringRequest(string apiPassword, string sender) {
            this.apiPassword = apiPassword;
            this.sender = sender;
        }
    }
}
