namespace PacketaSoapService {
    using System.Xml.Serialization;

    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.zasilkovna.cz/api/soap.wsdl")]
    public partial class IncorrectApiPasswordFault {
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.zasilkovna.cz/api/soap.wsdl")]
    public partial class ReturnDestinationServiceClient {
        
        private string apiKeyField;
        
        private string eshopField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string apiKey {
            get {
                return this.apiKeyField;
            }
            set {
                this.apiKeyField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public string eshop {
            get {
                return this.eshopField;
            }
            set {
                this.eshopField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.zasilkovna.cz/api/soap.wsdl")]
    public partial class ReturnDestinationServiceAddress {
        
        private string nameField;
        
        private string surnameField;
        
        private string streetField;
        
        private string houseNumberField;
        
        private string cityField;
        
        private string zipField;
        
        private string phoneField;
        
        private string emailField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public string surname {
            get {
                return this.surnameField;
            }
            set {
                this.surnameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public string street {
            get {
                return this.streetField;
            }
            set {
                this.streetField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public string houseNumber {
            get {
                return this.houseNumberField;
            }
            set {
                this.houseNumberField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=4)]
        public string city {
            get {
                return this.cityField;
            }
            set {
                this.cityField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=5)]
        public string zip {
            get {
                return this.zipField;
            }
            set {
                this.zipField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=6)]
        public string phone {
            get {
                return this.phoneField;
            }
            set {
                this.phoneField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=7)]
        public string email {
            get {
                return this.emailField;
            }
            set {
                this.emailField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.zasilkovna.cz/api/soap.wsdl")]
    public partial class ReturnDestinationService {
        
        private object[] itemsField;
        
        [System.Xml.Serialization.XmlElementAttribute("addressId", typeof(uint), Order=0)]
        [System.Xml.Serialization.XmlElementAttribute("carrierPickupPoint", typeof(string), IsNullable=true, Order=0)]
        [System.Xml.Serialization.XmlElementAttribute("client", typeof(ReturnDestinationServiceClient), Order=0)]
        [System.Xml.Serialization.XmlElementAttribute("returnAddress", typeof(ReturnDestinationServiceAddress), Order=0)]
        public object[] Items {
            get {
                return this.itemsField;
            }
            set {
                this.itemsField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.zasilkovna.cz/api/soap.wsdl")]
    public partial class LastMileCarrierService {
        
        private uint addressIdField;
        
        private string foreignIdField;
        
        private string barcodeField;
        
        private string trackingCodeField;
        
        public uint addressId {
            get {
                return this.addressIdField;
            }
            set {
                this.addressIdField = value;
            }
        }
        
        public string foreignId {
            get {
                return this.foreignIdField;
            }
            set {
                this.foreignIdField = value;
            }
        }
        
        public string barcode {
            get {
                return this.barcodeField;
            }
            set {
                this.barcodeField = value;
            }
        }
        
        public string trackingCode {
            get {
                return this.trackingCodeField;
            }
            set {
                this.trackingCodeField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.zasilkovna.cz/api/soap.wsdl")]
    public partial class FirstMileCarrierService {
        
        private uint addressIdField;
        
        private string foreignIdField;
        
        private string barcodeField;
        
        private string trackingCodeField;
        
        public uint addressId {
            get {
                return this.addressIdField;
            }
            set {
                this.addressIdField = value;
            }
        }
        
        public string foreignId {
            get {
                return this.foreignIdField;
            }
            set {
                this.foreignIdField = value;
            }
        }
        
        public string barcode {
            get {
                return this.barcodeField;
            }
            set {
                this.barcodeField = value;
            }
        }
        
        public string trackingCode {
            get {
                return this.trackingCodeField;
            }
            set {
                this.trackingCodeField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.zasilkovna.cz/api/soap.wsdl")]
    public partial class Services {
        
        private FirstMileCarrierService firstMileCarrierField;
        
        private LastMileCarrierService lastMileCarrierField;
        
        private ReturnDestinationService returnDestinationField;
        
        public FirstMileCarrierService firstMileCarrier {
            get {
                return this.firstMileCarrierField;
            }
            set {
                this.firstMileCarrierField = value;
            }
        }
        
        public LastMileCarrierService lastMileCarrier {
            get {
                return this.lastMileCarrierField;
            }
            set {
                this.lastMileCarrierField = value;
            }
        }
        
        public ReturnDestinationService returnDestination {
            get {
                return this.returnDestinationField;
            }
            set {
                this.returnDestinationField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.zasilkovna.cz/api/soap.wsdl")]
    public partial class AllowTrackingForUsers {
        
        private string[] apiKeysField;
        
        [System.Xml.Serialization.XmlArrayAttribute(Order=0)]
        [System.Xml.Serialization.XmlArrayItemAttribute("apiKey", IsNullable=false)]
        public string[] apiKeys {
            get {
                return this.apiKeysField;
            }
            set {
                this.apiKeysField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.zasilkovna.cz/api/soap.wsdl")]
    public partial class Security {
        
        private bool allowPublicTrackingField;
        
        private AllowTrackingForUsers allowTrackingForUsersField;
        
        public Security() {
            this.allowPublicTrackingField = false;
        }
        
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool allowPublicTracking {
            get {
                return this.allowPublicTrackingField;
            }
            set {
                this.allowPublicTrackingField = value;
            }
        }
        
        public AllowTrackingForUsers allowTrackingForUsers {
            get {
                return this.allowTrackingForUsersField;
            }
            set {
                this.allowTrackingForUsersField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.zasilkovna.cz/api/soap.wsdl")]
    public partial class Item {
        
        private Attribute[] attributesField;
        
        [System.Xml.Serialization.XmlArrayItemAttribute("attribute", IsNullable=false)]
        public Attribute[] attributes {
            get {
                return this.attributesField;
            }
            set {
                this.attributesField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.zasilkovna.cz/api/soap.wsdl")]
    public partial class Attribute {
        
        private string keyField;
        
        private string valueField;
        
        public string key {
            get {
                return this.keyField;
            }
            set {
                this.keyField = value;
            }
        }
        
        public string value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.zasilkovna.cz/api/soap.wsdl")]
    public partial class Size {
        
        private uint lengthField;
        
        private uint widthField;
        
        private uint heightField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public uint length {
            get {
                return this.lengthField;
            }
            set {
                this.lengthField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public uint width {
            get {
                return this.widthField;
            }
            set {
                this.widthField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public uint height {
            get {
                return this.heightField;
            }
            set {
                this.heightField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.zasilkovna.cz/api/soap.wsdl")]
    public partial class CustomsDeclarationItem {
        
        private string customsCodeField;
        
        private decimal valueField;
        
        private string productNameEnField;
        
        private string productNameField;
        
        private uint unitsCountField;
        
        private string countryOfOriginField;
        
        private uint weightField;
        
        private bool isFoodBookField;
        
        private bool isVocField;
        
        private string vocWeightField;
        
        private uint eanField;
        
        private bool isPreciousMetalField;
        
        private bool isSaltField;
        
        public CustomsDeclarationItem() {
            this.unitsCountField = ((uint)(0));
            this.isFoodBookField = false;
            this.isVocField = false;
            this.vocWeightField = "0";
            this.eanField = ((uint)(0));
            this.isPreciousMetalField = false;
            this.isSaltField = false;
        }
        
        public string customsCode {
            get {
                return this.customsCodeField;
            }
            set {
                this.customsCodeField = value;
            }
        }
        
        public decimal value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
        
        public string productNameEn {
            get {
                return this.productNameEnField;
            }
            set {
                this.productNameEnField = value;
            }
        }
        
        public string productName {
            get {
                return this.productNameField;
            }
            set {
                this.productNameField = value;
            }
        }
        
        public uint unitsCount {
            get {
                return this.unitsCountField;
            }
            set {
                this.unitsCountField = value;
            }
        }
        
        public string countryOfOrigin {
            get {
                return this.countryOfOriginField;
            }
            set {
                this.countryOfOriginField = value;
            }
        }
        
        public uint weight {
            get {
                return this.weightField;
            }
            set {
                this.weightField = value;
            }
        }
        
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool isFoodBook {
            get {
                return this.isFoodBookField;
            }
            set {
                this.isFoodBookField = value;
            }
        }
        
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool isVoc {
            get {
                return this.isVocField;
            }
            set {
                this.isVocField = value;
            }
        }
        
        [System.ComponentModel.DefaultValueAttribute("0")]
        public string vocWeight {
            get {
                return this.vocWeightField;
            }
            set {
                this.vocWeightField = value;
            }
        }
        
        [System.ComponentModel.DefaultValueAttribute(typeof(uint), "0")]
        public uint ean {
            get {
                return this.eanField;
            }
            set {
                this.eanField = value;
            }
        }
        
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool isPreciousMetal {
            get {
                return this.isPreciousMetalField;
            }
            set {
                this.isPreciousMetalField = value;
            }
        }
        
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool isSalt {
            get {
                return this.isSaltField;
            }
            set {
                this.isSaltField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.zasilkovna.cz/api/soap.wsdl")]
    public partial class CustomsDeclaration {
        
        private ead eadField;
        
        private decimal deliveryCostField;
        
        private bool isDocumentField;
        
        private bool isDocumentFieldSpecified;
        
        private string invoiceNumberField;
        
        private System.DateTime invoiceIssueDateField;
        
        private bool invoiceIssueDateFieldSpecified;
        
        private string mrnField;
        
        private uint eadFileField;
        
        private bool eadFileFieldSpecified;
        
        private uint invoiceFileField;
        
        private bool invoiceFileFieldSpecified;
        
        private CustomsDeclarationItem[] itemsField;
        
        public ead ead {
            get {
                return this.eadField;
            }
            set {
                this.eadField = value;
            }
        }
        
        public decimal deliveryCost {
            get {
                return this.deliveryCostField;
            }
            set {
                this.deliveryCostField = value;
            }
        }
        
        public bool isDocument {
            get {
                return this.isDocumentField;
            }
            set {
                this.isDocumentField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool isDocumentSpecified {
            get {
                return this.isDocumentFieldSpecified;
            }
            set {
                this.isDocumentFieldSpecified = value;
            }
        }
        
        public string invoiceNumber {
            get {
                return this.invoiceNumberField;
            }
            set {
                this.invoiceNumberField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="date")]
        public System.DateTime invoiceIssueDate {
            get {
                return this.invoiceIssueDateField;
            }
            set {
                this.invoiceIssueDateField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool invoiceIssueDateSpecified {
            get {
                return this.invoiceIssueDateFieldSpecified;
            }
            set {
                this.invoiceIssueDateFieldSpecified = value;
            }
        }
        
        public string mrn {
            get {
                return this.mrnField;
            }
            set {
                this.mrnField = value;
            }
        }
        
        public uint eadFile {
            get {
                return this.eadFileField;
            }
            set {
                this.eadFileField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool eadFileSpecified {
            get {
                return this.eadFileFieldSpecified;
            }
            set {
                this.eadFileFieldSpecified = value;
            }
        }
        
        public uint invoiceFile {
            get {
                return this.invoiceFileField;
            }
            set {
                this.invoiceFileField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool invoiceFileSpecified {
            get {
                return this.invoiceFileFieldSpecified;
            }
            set {
                this.invoiceFileFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("item", IsNullable=false)]
        public CustomsDeclarationItem[] items {
            get {
                return this.itemsField;
            }
            set {
                this.itemsField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.zasilkovna.cz/api/soap.wsdl")]
    public partial class DispatchOrder {
        
        private string goodsField;
        
        private byte[] pdfField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string goods {
            get {
                return this.goodsField;
            }
            set {
                this.goodsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary", Order=1)]
        public byte[] pdf {
            get {
                return this.pdfField;
            }
            set {
                this.pdfField = value;
            }
        }
    }
}
