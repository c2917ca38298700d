/*
 * Holds the shipment data for one order as a plain data holder: recipient, pickup point, contact
 * details, price and currency, cash on delivery, weight, optional dimensions and a note. Each
 * property's label comes from a localization resource key through NopResourceDisplayName. The
 * class has no validation or logic, so any checks between related fields happen in the code that
 * fills or reads it.
 */
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace Fendalia.Plugin.Shipping.Packeta.Presentation.Models;

/// <summary>
/// Represents a Packeta shipment model
/// </summary>
public class PacketaShipmentModel
{
    #region Ctor

    /// <summary>
    /// The constructor sets nothing, so strings start as null, decimals and OrderId as 0 and both
    /// flags as false until binding or mapping fills them.
    /// </summary>
    public PacketaShipmentModel()
    {
    }

    #endregion
    
    #region Properties

    [NopResourceDisplayName("Plugins.Shipping.Packeta.Fields.PacketaCompanyName")]
    public string PacketaCompanyName { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.Packeta.Fields.PacketaRecipientName")]
    public string PacketaRecipientName { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.Packeta.Fields.PacketaPickupPointId")]
    public string PacketaPickupPointId { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.Packeta.Fields.PacketaPickupPointAddress")]
    public string PacketaPickupPointAddress { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.Packeta.Fields.PacketaPhone")]
    public string PacketaPhone { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.Packeta.Fields.PacketaEmail")]
    public string PacketaEmail { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.Packeta.Fields.PacketaEshopId")]
    public string PacketaEshopId { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.Packeta.Fields.OrderId")]
    public int OrderId { get; set; }

    /// <summary>
    /// The price is a bare decimal, and the code that reads it must pair it with PacketaCurrency,
    /// because no conversion or rounding happens here.
    /// </summary>
    [NopResourceDisplayName("Plugins.Shipping.Packeta.Fields.PacketaShippingPrice")]
    public decimal PacketaShippingPrice { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.Packeta.Fields.PacketaCurrency")]
    public string PacketaCurrency { get; set; }

    /// <summary>
    /// The flag and PacketaCashOnDeliveryAmount are set independently, so an amount can remain set
    /// while the flag is false, and this class does not clear it.
    /// </summary>
    [NopResourceDisplayName("Plugins.Shipping.Packeta.Fields.PacketaUseCashOnDelivery")]
    public bool PacketaUseCashOnDelivery { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.Packeta.Fields.PacketaCashOnDeliveryAmount")]
    public decimal PacketaCashOnDeliveryAmount { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.Packeta.Fields.PacketaWeight")]
    public decimal PacketaWeight { get; set; }

    /// <summary>
    /// PacketaLength, PacketaWidth and PacketaHeight are kept whether or not this flag is set, so
    /// the code that reads them decides whether to use them.
    /// </summary>
    [NopResourceDisplayName("Plugins.Shipping.Packeta.Fields.PacketaSpecifyDimensions")]
    public bool PacketaSpecifyDimensions { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.Packeta.Fields.PacketaLength")]
    public decimal PacketaLength { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.Packeta.Fields.PacketaWidth")]
    public decimal PacketaWidth { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.Packeta.Fields.PacketaHeight")]
    public decimal PacketaHeight { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.Packeta.Fields.PacketaNote")]
    public string PacketaNote { get; set; }

    #endregion
}
