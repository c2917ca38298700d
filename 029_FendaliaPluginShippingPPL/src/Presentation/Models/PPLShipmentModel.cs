/*
 * Holds one order's PPL shipment details for an edit form, grouping recipient, pickup point,
 * contact, price, cash-on-delivery and parcel size fields. Each label comes from a locale resource
 * key through NopResourceDisplayName. The model stores values only and enforces no link between
 * its fields.
 */
using Nop.Web.Framework.Mvc.ModelBinding;

namespace Fendalia.Plugin.Shipping.PPL.Presentation.Models;

public class PPLShipmentModel
{
    [NopResourceDisplayName("Plugins.Shipping.PPL.Fields.PPLCompanyName")]
    public string? PPLCompanyName { get; set; }
    
    [NopResourceDisplayName("Plugins.Shipping.PPL.Fields.PPLRecipientName")]
    public string? PPLRecipientName { get; set; }
    
    [NopResourceDisplayName("Plugins.Shipping.PPL.Fields.PPLPickupPointId")]
    public string? PPLPickupPointId { get; set; }
    
    [NopResourceDisplayName("Plugins.Shipping.PPL.Fields.PPLPickupPointAddress")]
    public string? PPLPickupPointAddress { get; set; }
    
    [NopResourceDisplayName("Plugins.Shipping.PPL.Fields.PPLPhone")]
    public string? PPLPhone { get; set; }
    
    [NopResourceDisplayName("Plugins.Shipping.PPL.Fields.PPLEmail")]
    public string? PPLEmail { get; set; }
    
    [NopResourceDisplayName("Plugins.Shipping.PPL.Fields.PPLEshopId")]
    public string? PPLEshopId { get; set; }
    
    /// <summary>
    /// Defaults to 0 when not set.
    /// </summary>
    [NopResourceDisplayName("Plugins.Shipping.PPL.Fields.OrderId")]
    public int OrderId { get; set; }
    
    [NopResourceDisplayName("Plugins.Shipping.PPL.Fields.PPLShippingPrice")]
    public decimal PPLShippingPrice { get; set; }
    
    /// <summary>
    /// A free string, not checked here against PPLShippingPrice.
    /// </summary>
    [NopResourceDisplayName("Plugins.Shipping.PPL.Fields.PPLCurrency")]
    public string? PPLCurrency { get; set; }
    
    /// <summary>
    /// The model does not tie this flag to PPLCashOnDeliveryAmount, so the amount keeps whatever
    /// value it was given when this is false.
    /// </summary>
    [NopResourceDisplayName("Plugins.Shipping.PPL.Fields.PPLUseCashOnDelivery")]
    public bool PPLUseCashOnDelivery { get; set; }
    
    [NopResourceDisplayName("Plugins.Shipping.PPL.Fields.PPLCashOnDeliveryAmount")]
    public decimal PPLCashOnDeliveryAmount { get; set; }
    
    [NopResourceDisplayName("Plugins.Shipping.PPL.Fields.PPLWeight")]
    public decimal PPLWeight { get; set; }
    
    /// <summary>
    /// PPLLength, PPLWidth and PPLHeight keep their values whatever this flag says, because nothing
    /// here clears them.
    /// </summary>
    [NopResourceDisplayName("Plugins.Shipping.PPL.Fields.PPLSpecifyDimensions")]
    public bool PPLSpecifyDimensions { get; set; }
    
    [NopResourceDisplayName("Plugins.Shipping.PPL.Fields.PPLLength")]
    public decimal PPLLength { get; set; }
    
    [NopResourceDisplayName("Plugins.Shipping.PPL.Fields.PPLWidth")]
    public decimal PPLWidth { get; set; }
    
    [NopResourceDisplayName("Plugins.Shipping.PPL.Fields.PPLHeight")]
    public decimal PPLHeight { get; set; }
    
    [NopResourceDisplayName("Plugins.Shipping.PPL.Fields.PPLNote")]
    public string? PPLNote { get; set; }
}
