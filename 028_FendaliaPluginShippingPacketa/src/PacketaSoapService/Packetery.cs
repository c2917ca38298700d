namespace PacketaSoapService
{
    using System.ServiceModel;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://www.zasilkovna.cz/api/soap.wsdl", ConfigurationName="PacketaSoapService.Packetery")]
    public interface Packetery
    {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.zasilkovna.cz/api/soap/packetAttributesValid", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(IncorrectApiPasswordFault), Action="http://www.zasilkovna.cz/api/soap/packetAttributesValid", Name="IncorrectApiPasswordFault")]
        [System.ServiceModel.FaultContractAttribute(typeof(PacketAttributesFault), Action="http://www.zasilkovna.cz/api/soap/packetAttributesValid", Name="PacketAttributesFault")]
        [System.ServiceModel.FaultContractAttribute(typeof(DispatchOrderNotAllowedFault), Action="http://www.zasilkovna.cz/api/soap/packetAttributesValid", Name="DispatchOrderNotAllowedFault")]
        [System.ServiceModel.FaultContractAttribute(typeof(DispatchOrderInvalidPdfFault), Action="http://www.zasilkovna.cz/api/soap/packetAttributesValid", Name="DispatchOrderInvalidPdfFault")]
        [System.ServiceModel.FaultContractAttribute(typeof(DispatchOrderUnknownCodeFault), Action="http://www.zasilkovna.cz/api/soap/packetAttributesValid", Name="DispatchOrderUnknownCodeFault")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<packetAttributesValidResponse> packetAttributesValidAsync(packetAttributesValidRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.zasilkovna.cz/api/soap/packetClaimAttributesValid", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(IncorrectApiPasswordFault), Action="http://www.zasilkovna.cz/api/soap/packetClaimAttributesValid", Name="IncorrectApiPasswordFault")]
        [System.ServiceModel.FaultContractAttribute(typeof(PacketAttributesFault), Action="http://www.zasilkovna.cz/api/soap/packetClaimAttributesValid", Name="PacketAttributesFault")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<packetClaimAttributesValidResponse> packetClaimAttributesValidAsync(packetClaimAttributesValidRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.zasilkovna.cz/api/soap/createPacket", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(IncorrectApiPasswordFault), Action="http://www.zasilkovna.cz/api/soap/createPacket", Name="IncorrectApiPasswordFault")]
        [System.ServiceModel.FaultContractAttribute(typeof(PacketAttributesFault), Action="http://www.zasilkovna.cz/api/soap/createPacket", Name="PacketAttributesFault")]
        [System.ServiceModel.FaultContractAttribute(typeof(DispatchOrderNotAllowedFault), Action="http://www.zasilkovna.cz/api/soap/createPacket", Name="DispatchOrderNotAllowedFault")]
        [System.ServiceModel.FaultContractAttribute(typeof(DispatchOrderInvalidPdfFault), Action="http://www.zasilkovna.cz/api/soap/createPacket", Name="DispatchOrderInvalidPdfFault")]
        [System.ServiceModel.FaultContractAttribute(typeof(DispatchOrderUnknownCodeFault), Action="http://www.zasilkovna.cz/api/soap/createPacket", Name="DispatchOrderUnknownCodeFault")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<createPacketResponse> createPacketAsync(createPacketRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.zasilkovna.cz/api/soap/cancelPacket", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(IncorrectApiPasswordFault), Action="http://www.zasilkovna.cz/api/soap/cancelPacket", Name="IncorrectApiPasswordFault")]
        [System.ServiceModel.FaultContractAttribute(typeof(PacketIdFault), Action="http://www.zasilkovna.cz/api/soap/cancelPacket", Name="PacketIdFault")]
        [System.ServiceModel.FaultContractAttribute(typeof(CancelNotAllowedFault), Action="http://www.zasilkovna.cz/api/soap/cancelPacket", Name="CancelNotAllowedFault")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<cancelPacketResponse> cancelPacketAsync(cancelPacketRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.zasilkovna.cz/api/soap/createPackets", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(IncorrectApiPasswordFault), Action="http://www.zasilkovna.cz/api/soap/createPackets", Name="IncorrectApiPasswordFault")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<createPacketsResponse> createPacketsAsync(createPacketsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.zasilkovna.cz/api/soap/createPacketsB2B", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(IncorrectApiPasswordFault), Action="http://www.zasilkovna.cz/api/soap/createPacketsB2B", Name="IncorrectApiPasswordFault")]
        [System.ServiceModel.FaultContractAttribute(typeof(AccessDeniedFault), Action="http://www.zasilkovna.cz/api/soap/createPacketsB2B", Name="AccessDeniedFault")]
        [System.ServiceModel.FaultContractAttribute(typeof(PacketAttributesFault), Action="http://www.zasilkovna.cz/api/soap/createPacketsB2B", Name="PacketAttributesFault")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<createPacketsB2BResponse> createPacketsB2BAsync(createPacketsB2BRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.zasilkovna.cz/api/soap/createPacketClaim", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(IncorrectApiPasswordFault), Action="http://www.zasilkovna.cz/api/soap/createPacketClaim", Name="IncorrectApiPasswordFault")]
        [System.ServiceModel.FaultContractAttribute(typeof(PacketAttributesFault), Action="http://www.zasilkovna.cz/api/soap/createPacketClaim", Name="PacketAttributesFault")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<createPacketClaimResponse> createPacketClaimAsync(createPacketClaimRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.zasilkovna.cz/api/soap/createPacketClaimWithPassword", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(IncorrectApiPasswordFault), Action="http://www.zasilkovna.cz/api/soap/createPacketClaimWithPassword", Name="IncorrectApiPasswordFault")]
        [System.ServiceModel.FaultContractAttribute(typeof(PacketAttributesFault), Action="http://www.zasilkovna.cz/api/soap/createPacketClaimWithPassword", Name="PacketAttributesFault")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<createPacketClaimWithPasswordResponse> createPacketClaimWithPasswordAsync(createPacketClaimWithPasswordRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.zasilkovna.cz/api/soap/createShipment", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(IncorrectApiPasswordFault), Action="http://www.zasilkovna.cz/api/soap/createShipment", Name="IncorrectApiPasswordFault")]
        [System.ServiceModel.FaultContractAttribute(typeof(PacketIdsFault), Action="http://www.zasilkovna.cz/api/soap/createShipment", Name="PacketIdsFault")]
        [System.ServiceModel.FaultContractAttribute(typeof(NoPacketIdsFault), Action="http://www.zasilkovna.cz/api/soap/createShipment", Name="NoPacketIdsFault")]
        [System.ServiceModel.FaultContractAttribute(typeof(CustomBarcodeNotAllowedFault), Action="http://www.zasilkovna.cz/api/soap/createShipment", Name="CustomBarcodeNotAllowedFault")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<createShipmentResponse> createShipmentAsync(createShipmentRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.zasilkovna.cz/api/soap/shipmentPackets", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(IncorrectApiPasswordFault), Action="http://www.zasilkovna.cz/api/soap/shipmentPackets", Name="IncorrectApiPasswordFault")]
        [System.ServiceModel.FaultContractAttribute(typeof(ShipmentNotFoundFault), Action="http://www.zasilkovna.cz/api/soap/shipmentPackets", Name="ShipmentNotFoundFault")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<shipmentPacketsResponse> shipmentPacketsAsync(shipmentPacketsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.zasilkovna.cz/api/soap/packetStatus", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(IncorrectApiPasswordFault), Action="http://www.zasilkovna.cz/api/soap/packetStatus", Name="IncorrectApiPasswordFault")]
        [System.ServiceModel.FaultContractAttribute(typeof(PacketIdFault), Action="http://www.zasilkovna.cz/api/soap/packetStatus", Name="PacketIdFault")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<packetStatusResponse> packetStatusAsync(packetStatusRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.zasilkovna.cz/api/soap/packetTracking", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(IncorrectApiPasswordFault), Action="http://www.zasilkovna.cz/api/soap/packetTracking", Name="IncorrectApiPasswordFault")]
        [System.ServiceModel.FaultContractAttribute(typeof(PacketIdFault), Action="http://www.zasilkovna.cz/api/soap/packetTracking", Name="PacketIdFault")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<packetTrackingResponse> packetTrackingAsync(packetTrackingRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.zasilkovna.cz/api/soap/packetCourierTracking", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(IncorrectApiPasswordFault), Action="http://www.zasilkovna.cz/api/soap/packetCourierTracking", Name="IncorrectApiPasswordFault")]
        [System.ServiceModel.FaultContractAttribute(typeof(PacketIdFault), Action="http://www.zasilkovna.cz/api/soap/packetCourierTracking", Name="PacketIdFault")]
        [System.ServiceModel.FaultContractAttribute(typeof(ExternalGatewayFault), Action="http://www.zasilkovna.cz/api/soap/packetCourierTracking", Name="ExternalGatewayFault")]
        [System.ServiceModel.FaultContractAttribute(typeof(NoPacketCourierDataFault), Action="http://www.zasilkovna.cz/api/soap/packetCourierTracking", Name="NoPacketCourierDataFault")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<packetCourierTrackingResponse> packetCourierTrackingAsync(packetCourierTrackingRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.zasilkovna.cz/api/soap/packetGetStoredUntil", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(IncorrectApiPasswordFault), Action="http://www.zasilkovna.cz/api/soap/packetGetStoredUntil", Name="IncorrectApiPasswordFault")]
        [System.ServiceModel.FaultContractAttribute(typeof(PacketIdFault), Action="http://www.zasilkovna.cz/api/soap/packetGetStoredUntil", Name="PacketIdFault")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<packetGetStoredUntilResponse> packetGetStoredUntilAsync(packetGetStoredUntilRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.zasilkovna.cz/api/soap/packetSetStoredUntil", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(IncorrectApiPasswordFault), Action="http://www.zasilkovna.cz/api/soap/packetSetStoredUntil", Name="IncorrectApiPasswordFault")]
        [System.ServiceModel.FaultContractAttribute(typeof(PacketIdFault), Action="http://www.zasilkovna.cz/api/soap/packetSetStoredUntil", Name="PacketIdFault")]
        [System.ServiceModel.FaultContractAttribute(typeof(DateOutOfRangeFault), Action="http://www.zasilkovna.cz/api/soap/packetSetStoredUntil", Name="DateOutOfRangeFault")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<packetSetStoredUntilResponse> packetSetStoredUntilAsync(packetSetStoredUntilRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.zasilkovna.cz/api/soap/barcodePng", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(IncorrectApiPasswordFault), Action="http://www.zasilkovna.cz/api/soap/barcodePng", Name="IncorrectApiPasswordFault")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<barcodePngResponse> barcodePngAsync(barcodePngRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.zasilkovna.cz/api/soap/packetLabelPdf", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(IncorrectApiPasswordFault), Action="http://www.zasilkovna.cz/api/soap/packetLabelPdf", Name="IncorrectApiPasswordFault")]
        [System.ServiceModel.FaultContractAttribute(typeof(PacketIdFault), Action="http://www.zasilkovna.cz/api/soap/packetLabelPdf", Name="PacketIdFault")]
        [System.ServiceModel.FaultContractAttribute(typeof(UnknownLabelFormatFault), Action="http://www.zasilkovna.cz/api/soap/packetLabelPdf", Name="UnknownLabelFormatFault")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<packetLabelPdfResponse> packetLabelPdfAsync(packetLabelPdfRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.zasilkovna.cz/api/soap/packetsLabelsPdf", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(IncorrectApiPasswordFault), Action="http://www.zasilkovna.cz/api/soap/packetsLabelsPdf", Name="IncorrectApiPasswordFault")]
        [System.ServiceModel.FaultContractAttribute(typeof(NoPacketIdsFault), Action="http://www.zasilkovna.cz/api/soap/packetsLabelsPdf", Name="NoPacketIdsFault")]
        [System.ServiceModel.FaultContractAttribute(typeof(PacketIdsFault), Action="http://www.zasilkovna.cz/api/soap/packetsLabelsPdf", Name="PacketIdsFault")]
        [System.ServiceModel.FaultContractAttribute(typeof(UnknownLabelFormatFault), Action="http://www.zasilkovna.cz/api/soap/packetsLabelsPdf", Name="UnknownLabelFormatFault")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<packetsLabelsPdfResponse> packetsLabelsPdfAsync(packetsLabelsPdfRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.zasilkovna.cz/api/soap/packetLabelZpl", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(IncorrectApiPasswordFault), Action="http://www.zasilkovna.cz/api/soap/packetLabelZpl", Name="IncorrectApiPasswordFault")]
        [System.ServiceModel.FaultContractAttribute(typeof(PacketIdFault), Action="http://www.zasilkovna.cz/api/soap/packetLabelZpl", Name="PacketIdFault")]
        [System.ServiceModel.FaultContractAttribute(typeof(UnknownLabelFormatFault), Action="http://www.zasilkovna.cz/api/soap/packetLabelZpl", Name="UnknownLabelFormatFault")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<packetLabelZplResponse> packetLabelZplAsync(packetLabelZplRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.zasilkovna.cz/api/soap/setCountryStatus", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(IncorrectApiPasswordFault), Action="http://www.zasilkovna.cz/api/soap/setCountryStatus", Name="IncorrectApiPasswordFault")]
        [System.ServiceModel.FaultContractAttribute(typeof(ArgumentsFault), Action="http://www.zasilkovna.cz/api/soap/setCountryStatus", Name="ArgumentsFault")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<setCountryStatusResponse> setCountryStatusAsync(setCountryStatusRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.zasilkovna.cz/api/soap/setBranchStatus", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(IncorrectApiPasswordFault), Action="http://www.zasilkovna.cz/api/soap/setBranchStatus", Name="IncorrectApiPasswordFault")]
        [System.ServiceModel.FaultContractAttribute(typeof(ArgumentsFault), Action="http://www.zasilkovna.cz/api/soap/setBranchStatus", Name="ArgumentsFault")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<setBranchStatusResponse> setBranchStatusAsync(setBranchStatusRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.zasilkovna.cz/api/soap/packetCourierNumber", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(IncorrectApiPasswordFault), Action="http://www.zasilkovna.cz/api/soap/packetCourierNumber", Name="IncorrectApiPasswordFault")]
        [System.ServiceModel.FaultContractAttribute(typeof(PacketIdFault), Action="http://www.zasilkovna.cz/api/soap/packetCourierNumber", Name="PacketIdFault")]
        [System.ServiceModel.FaultContractAttribute(typeof(NotSupportedFault), Action="http://www.zasilkovna.cz/api/soap/packetCourierNumber", Name="NotSupportedFault")]
        [System.ServiceModel.FaultContractAttribute(typeof(ExternalGatewayFault), Action="http://www.zasilkovna.cz/api/soap/packetCourierNumber", Name="ExternalGatewayFault")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<packetCourierNumberResponse> packetCourierNumberAsync(packetCourierNumberRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.zasilkovna.cz/api/soap/packetCourierNumberV2", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(IncorrectApiPasswordFault), Action="http://www.zasilkovna.cz/api/soap/packetCourierNumberV2", Name="IncorrectApiPasswordFault")]
        [System.ServiceModel.FaultContractAttribute(typeof(PacketIdFault), Action="http://www.zasilkovna.cz/api/soap/packetCourierNumberV2", Name="PacketIdFault")]
        [System.ServiceModel.FaultContractAttribute(typeof(NotSupportedFault), Action="http://www.zasilkovna.cz/api/soap/packetCourierNumberV2", Name="NotSupportedFault")]
        [System.ServiceModel.FaultContractAttribute(typeof(ExternalGatewayFault), Action="http://www.zasilkovna.cz/api/soap/packetCourierNumberV2", Name="ExternalGatewayFault")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<packetCourierNumberV2Response> packetCourierNumberV2Async(packetCourierNumberV2Request request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.zasilkovna.cz/api/soap/packetCourierBarcode", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(IncorrectApiPasswordFault), Action="http://www.zasilkovna.cz/api/soap/packetCourierBarcode", Name="IncorrectApiPasswordFault")]
        [System.ServiceModel.FaultContractAttribute(typeof(PacketIdFault), Action="http://www.zasilkovna.cz/api/soap/packetCourierBarcode", Name="PacketIdFault")]
        [System.ServiceModel.FaultContractAttribute(typeof(NotSupportedFault), Action="http://www.zasilkovna.cz/api/soap/packetCourierBarcode", Name="NotSupportedFault")]
        [System.ServiceModel.FaultContractAttribute(typeof(ExternalGatewayFault), Action="http://www.zasilkovna.cz/api/soap/packetCourierBarcode", Name="ExternalGatewayFault")]
        [System.ServiceModel.FaultContractAttribute(typeof(InvalidCourierNumber), Action="http://www.zasilkovna.cz/api/soap/packetCourierBarcode", Name="InvalidCourierNumber")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<packetCourierBarcodeResponse> packetCourierBarcodeAsync(packetCourierBarcodeRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.zasilkovna.cz/api/soap/packetCourierLabelPng", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(IncorrectApiPasswordFault), Action="http://www.zasilkovna.cz/api/soap/packetCourierLabelPng", Name="IncorrectApiPasswordFault")]
        [System.ServiceModel.FaultContractAttribute(typeof(PacketIdFault), Action="http://www.zasilkovna.cz/api/soap/packetCourierLabelPng", Name="PacketIdFault")]
        [System.ServiceModel.FaultContractAttribute(typeof(NotSupportedFault), Action="http://www.zasilkovna.cz/api/soap/packetCourierLabelPng", Name="NotSupportedFault")]
        [System.ServiceModel.FaultContractAttribute(typeof(ExternalGatewayFault), Action="http://www.zasilkovna.cz/api/soap/packetCourierLabelPng", Name="ExternalGatewayFault")]
        [System.ServiceModel.FaultContractAttribute(typeof(InvalidCourierNumber), Action="http://www.zasilkovna.cz/api/soap/packetCourierLabelPng", Name="InvalidCourierNumber")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<packetCourierLabelPngResponse> packetCourierLabelPngAsync(packetCourierLabelPngRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.zasilkovna.cz/api/soap/packetCourierLabelPdf", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(IncorrectApiPasswordFault), Action="http://www.zasilkovna.cz/api/soap/packetCourierLabelPdf", Name="IncorrectApiPasswordFault")]
        [System.ServiceModel.FaultContractAttribute(typeof(PacketIdFault), Action="http://www.zasilkovna.cz/api/soap/packetCourierLabelPdf", Name="PacketIdFault")]
        [System.ServiceModel.FaultContractAttribute(typeof(NotSupportedFault), Action="http://www.zasilkovna.cz/api/soap/packetCourierLabelPdf", Name="NotSupportedFault")]
        [System.ServiceModel.FaultContractAttribute(typeof(ExternalGatewayFault), Action="http://www.zasilkovna.cz/api/soap/packetCourierLabelPdf", Name="ExternalGatewayFault")]
        [System.ServiceModel.FaultContractAttribute(typeof(InvalidCourierNumber), Action="http://www.zasilkovna.cz/api/soap/packetCourierLabelPdf", Name="InvalidCourierNumber")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<packetCourierLabelPdfResponse> packetCourierLabelPdfAsync(packetCourierLabelPdfRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.zasilkovna.cz/api/soap/packetsCourierLabelsPdf", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(IncorrectApiPasswordFault), Action="http://www.zasilkovna.cz/api/soap/packetsCourierLabelsPdf", Name="IncorrectApiPasswordFault")]
        [System.ServiceModel.FaultContractAttribute(typeof(PacketIdFault), Action="http://www.zasilkovna.cz/api/soap/packetsCourierLabelsPdf", Name="PacketIdFault")]
        [System.ServiceModel.FaultContractAttribute(typeof(NotSupportedFault), Action="http://www.zasilkovna.cz/api/soap/packetsCourierLabelsPdf", Name="NotSupportedFault")]
        [System.ServiceModel.FaultContractAttribute(typeof(ExternalGatewayFault), Action="http://www.zasilkovna.cz/api/soap/packetsCourierLabelsPdf", Name="ExternalGatewayFault")]
        [System.ServiceModel.FaultContractAttribute(typeof(InvalidCourierNumber), Action="http://www.zasilkovna.cz/api/soap/packetsCourierLabelsPdf", Name="InvalidCourierNumber")]
        [System.ServiceModel.FaultContractAttribute(typeof(NoPacketIdsFault), Action="http://www.zasilkovna.cz/api/soap/packetsCourierLabelsPdf", Name="NoPacketIdsFault")]
        [System.ServiceModel.FaultContractAttribute(typeof(UnknownLabelFormatFault), Action="http://www.zasilkovna.cz/api/soap/packetsCourierLabelsPdf", Name="UnknownLabelFormatFault")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<packetsCourierLabelsPdfResponse> packetsCourierLabelsPdfAsync(packetsCourierLabelsPdfRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.zasilkovna.cz/api/soap/packetCourierLabelZpl", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(IncorrectApiPasswordFault), Action="http://www.zasilkovna.cz/api/soap/packetCourierLabelZpl", Name="IncorrectApiPasswordFault")]
        [System.ServiceModel.FaultContractAttribute(typeof(PacketIdFault), Action="http://www.zasilkovna.cz/api/soap/packetCourierLabelZpl", Name="PacketIdFault")]
        [System.ServiceModel.FaultContractAttribute(typeof(NotSupportedFault), Action="http://www.zasilkovna.cz/api/soap/packetCourierLabelZpl", Name="NotSupportedFault")]
        [System.ServiceModel.FaultContractAttribute(typeof(ExternalGatewayFault), Action="http://www.zasilkovna.cz/api/soap/packetCourierLabelZpl", Name="ExternalGatewayFault")]
        [System.ServiceModel.FaultContractAttribute(typeof(InvalidCourierNumber), Action="http://www.zasilkovna.cz/api/soap/packetCourierLabelZpl", Name="InvalidCourierNumber")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<packetCourierLabelZplResponse> packetCourierLabelZplAsync(packetCourierLabelZplRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.zasilkovna.cz/api/soap/packetCourierConfirm", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(IncorrectApiPasswordFault), Action="http://www.zasilkovna.cz/api/soap/packetCourierConfirm", Name="IncorrectApiPasswordFault")]
        [System.ServiceModel.FaultContractAttribute(typeof(PacketIdFault), Action="http://www.zasilkovna.cz/api/soap/packetCourierConfirm", Name="PacketIdFault")]
        [System.ServiceModel.FaultContractAttribute(typeof(NotSupportedFault), Action="http://www.zasilkovna.cz/api/soap/packetCourierConfirm", Name="NotSupportedFault")]
        [System.ServiceModel.FaultContractAttribute(typeof(ExternalGatewayFault), Action="http://www.zasilkovna.cz/api/soap/packetCourierConfirm", Name="ExternalGatewayFault")]
        [System.ServiceModel.FaultContractAttribute(typeof(InvalidCourierNumber), Action="http://www.zasilkovna.cz/api/soap/packetCourierConfirm", Name="InvalidCourierNumber")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<packetCourierConfirmResponse> packetCourierConfirmAsync(packetCourierConfirmRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.zasilkovna.cz/api/soap/senderGetReturnString", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(IncorrectApiPasswordFault), Action="http://www.zasilkovna.cz/api/soap/senderGetReturnString", Name="IncorrectApiPasswordFault")]
        [System.ServiceModel.FaultContractAttribute(typeof(SenderNotExists), Action="http://www.zasilkovna.cz/api/soap/senderGetReturnString", Name="SenderNotExists")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<senderGetReturnStringResponse> senderGetReturnStringAsync(senderGetReturnStringRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.zasilkovna.cz/api/soap/senderGetReturnRouting", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(IncorrectApiPasswordFault), Action="http://www.zasilkovna.cz/api/soap/senderGetReturnRouting", Name="IncorrectApiPasswordFault")]
        [System.ServiceModel.FaultContractAttribute(typeof(SenderNotExists), Action="http://www.zasilkovna.cz/api/soap/senderGetReturnRouting", Name="SenderNotExists")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<senderGetReturnRoutingResponse> senderGetReturnRoutingAsync(senderGetReturnRoutingRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.zasilkovna.cz/api/soap/adviseBranch", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(IncorrectApiPasswordFault), Action="http://www.zasilkovna.cz/api/soap/adviseBranch", Name="IncorrectApiPasswordFault")]
        [System.ServiceModel.FaultContractAttribute(typeof(InvalidEmailAddressFault), Action="http://www.zasilkovna.cz/api/soap/adviseBranch", Name="InvalidEmailAddressFault")]
        [System.ServiceModel.FaultContractAttribute(typeof(InvalidPhoneNumberFault), Action="http://www.zasilkovna.cz/api/soap/adviseBranch", Name="InvalidPhoneNumberFault")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<adviseBranchResponse> adviseBranchAsync(adviseBranchRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.zasilkovna.cz/api/soap/packetCod", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(IncorrectApiPasswordFault), Action="http://www.zasilkovna.cz/api/soap/packetCod", Name="IncorrectApiPasswordFault")]
        [System.ServiceModel.FaultContractAttribute(typeof(PacketIdFault), Action="http://www.zasilkovna.cz/api/soap/packetCod", Name="PacketIdFault")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<packetCodResponse> packetCodAsync(packetCodRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.zasilkovna.cz/api/soap/updatePacket", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(IncorrectApiPasswordFault), Action="http://www.zasilkovna.cz/api/soap/updatePacket", Name="IncorrectApiPasswordFault")]
        [System.ServiceModel.FaultContractAttribute(typeof(PacketIdFault), Action="http://www.zasilkovna.cz/api/soap/updatePacket", Name="PacketIdFault")]
        [System.ServiceModel.FaultContractAttribute(typeof(PacketAttributesFault), Action="http://www.zasilkovna.cz/api/soap/updatePacket", Name="PacketAttributesFault")]
        [System.ServiceModel.FaultContractAttribute(typeof(TooLateToUpdateCodFault), Action="http://www.zasilkovna.cz/api/soap/updatePacket", Name="TooLateToUpdateCodFault")]
        [System.ServiceModel.FaultContractAttribute(typeof(CodUpdateNotAllowedFault), Action="http://www.zasilkovna.cz/api/soap/updatePacket", Name="CodUpdateNotAllowedFault")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<updatePacketResponse> updatePacketAsync(updatePacketRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.zasilkovna.cz/api/soap/getConsignmentPassword", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(IncorrectApiPasswordFault), Action="http://www.zasilkovna.cz/api/soap/getConsignmentPassword", Name="IncorrectApiPasswordFault")]
        [System.ServiceModel.FaultContractAttribute(typeof(PacketIdFault), Action="http://www.zasilkovna.cz/api/soap/getConsignmentPassword", Name="PacketIdFault")]
        [System.ServiceModel.FaultContractAttribute(typeof(AccessDeniedFault), Action="http://www.zasilkovna.cz/api/soap/getConsignmentPassword", Name="AccessDeniedFault")]
        [System.ServiceModel.FaultContractAttribute(typeof(PacketAttributesFault), Action="http://www.zasilkovna.cz/api/soap/getConsignmentPassword", Name="PacketAttributesFault")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<getConsignmentPasswordResponse> getConsignmentPasswordAsync(getConsignmentPasswordRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.zasilkovna.cz/api/soap/createStorageFile", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(IncorrectApiPasswordFault), Action="http://www.zasilkovna.cz/api/soap/createStorageFile", Name="IncorrectApiPasswordFault")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<createStorageFileResponse> createStorageFileAsync(createStorageFileRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.zasilkovna.cz/api/soap/listStorageFile", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(IncorrectApiPasswordFault), Action="http://www.zasilkovna.cz/api/soap/listStorageFile", Name="IncorrectApiPasswordFault")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<listStorageFileResponse> listStorageFileAsync(listStorageFileRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.zasilkovna.cz/api/soap/packetInfo", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(PacketIdFault), Action="http://www.zasilkovna.cz/api/soap/packetInfo", Name="PacketIdFault")]
        [System.ServiceModel.FaultContractAttribute(typeof(IncorrectApiPasswordFault), Action="http://www.zasilkovna.cz/api/soap/packetInfo", Name="IncorrectApiPasswordFault")]
        [System.ServiceModel.FaultContractAttribute(typeof(NoPacketCourierDataFault), Action="http://www.zasilkovna.cz/api/soap/packetInfo", Name="NoPacketCourierDataFault")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<packetInfoResponse> packetInfoAsync(packetInfoRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.zasilkovna.cz/api/soap/courierPickupOptions", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(IncorrectApiPasswordFault), Action="http://www.zasilkovna.cz/api/soap/courierPickupOptions", Name="IncorrectApiPasswordFault")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<courierPickupOptionsResponse> courierPickupOptionsAsync(courierPickupOptionsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.zasilkovna.cz/api/soap/createCourierPickup", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(IncorrectApiPasswordFault), Action="http://www.zasilkovna.cz/api/soap/createCourierPickup", Name="IncorrectApiPasswordFault")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<createCourierPickupResponse> createCourierPickupAsync(createCourierPickupRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.zasilkovna.cz/api/soap/cancelCourierPickup", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(IncorrectApiPasswordFault), Action="http://www.zasilkovna.cz/api/soap/cancelCourierPickup", Name="IncorrectApiPasswordFault")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<cancelCourierPickupResponse> cancelCourierPickupAsync(cancelCourierPickupRequest request);
    }
}
