/*
 * Gathers the per-order inputs for a DPD shipment: recipient and contact details, an optional
 * pickup point, price and currency, cash on delivery, weight, optional parcel dimensions and a
 * note. Each label is looked up from a locale resource key through NopResourceDisplayName. Unlike
 * ConfigurationModel, it is a plain class and does not derive from BaseNopModel.
 */
using Nop.Core.Domain.Localization;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace Fendalia.Plugin.Shipping.DPD.Presentation.Models;

public class DPDShipmentModel
{
    [NopResourceDisplayName("Plugins.Shipping.DPD.Fields.DPDCompanyName")]
    public string DPDCompanyName { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.DPD.Fields.DPDRecipientName")]
    public string DPDRecipientName { get; set; }

    /// <summary>
    /// The pickup point identifier and its address are kept as separate strings, and both stay null
    /// when unset.
    /// </summary>
    [NopResourceDisplayName("Plugins.Shipping.DPD.Fields.DPDPickupPointId")]
    public string DPDPickupPointId { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.DPD.Fields.DPDPickupPointAddress")]
    public string DPDPickupPointAddress { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.DPD.Fields.DPDPhone")]
    public string DPDPhone { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.DPD.Fields.DPDEmail")]
    public string DPDEmail { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.DPD.Fields.DPDEshopId")]
    public string DPDEshopId { get; set; } 

    /// <summary>
    /// Links the shipment to an order; as an int it defaults to 0 when no value is posted.
    /// </summary>
    [NopResourceDisplayName("Plugins.Shipping.DPD.Fields.OrderId")]
    public int OrderId { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.DPD.Fields.DPDShippingPrice")]
    public decimal DPDShippingPrice { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.DPD.Fields.DPDCurrency")]
    public string DPDCurrency { get; set; }

    /// <summary>
    /// Paired with DPDCashOnDeliveryAmount, which keeps its default of 0 when left unset.
    /// </summary>
    [NopResourceDisplayName("Plugins.Shipping.DPD.Fields.DPDUseCashOnDelivery")]
    public bool DPDUseCashOnDelivery { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.DPD.Fields.DPDCashOnDeliveryAmount")]
    public decimal DPDCashOnDeliveryAmount { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.DPD.Fields.DPDWeight")]
    public decimal DPDWeight { get; set; }

    /// <summary>
    /// Flag that goes with the three dimension fields below; each of them stays 0 unless a value is
    /// set.
    /// </summary>
    [NopResourceDisplayName("Plugins.Shipping.DPD.Fields.DPDSpecifyDimensions")]
    public bool DPDSpecifyDimensions { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.DPD.Fields.DPDLength")]
    public decimal DPDLength { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.DPD.Fields.DPDWidth")]
    public decimal DPDWidth { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.DPD.Fields.DPDHeight")]
    public decimal DPDHeight { get; set; }


    [NopResourceDisplayName("Plugins.Shipping.DPD.Fields.DPDNote")]
    public string DPDNote { get; set; }
}
