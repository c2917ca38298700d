using Fendalia.Plugin.Shipping.Packeta.Core.Enums;
using Nop.Core.Configuration;

namespace Fendalia.Plugin.Shipping.Packeta.Infrastructure.Settings;

public class PacketaSettings : ISettings
{
    public bool ShippingEnabled { get; set; }
    
    public string ApiUrl { get; set; }
    
    /// <summary>
    /// The API key and password are persisted as plain string settings like every other value in
    /// this class.
    /// </summary>
    public string ApiKey { get; set; }

    public string ApiPassword { get; set; }
    
    public string ShopIdentifier { get; set; }

    public bool AdvancedLoggingEnabled { get; set; }

    #region Auxiliary settings

    /// <summary>
    /// Default weight of parcels sent via Packeta. Used if the physical shipment does not have a valid weight.
    /// The unit follows the store's weight unit setting (e.g. kg).
    /// </summary>
    public int DefaultWeight { get; set; }

    /// <summary>
    /// Default height of parcels sent via Packeta. Used if the physical shipment does not have a valid height.
    /// Dimensions are used for carrier-based shipment processing and label generation,
    /// they are not used for rate calculation or checkout estimates. 
    /// The unit follows the store's dimension unit setting (e.g. cm).
    /// </summary>
    public decimal DefaultHeight { get; set; }

    /// <summary>
    /// Default width of parcels sent via Packeta. Used if the physical shipment does not have a valid width.
    /// Dimensions are used for carrier-based shipment processing and label generation,
    /// they are not used for rate calculation or checkout estimates. 
    /// The unit follows the store's dimension unit setting (e.g. cm).
    /// </summary>
    public decimal DefaultWidth { get; set; }

    /// <summary>
    /// Default length of parcels sent via Packeta. Used if the physical shipment does not have a valid length.
    /// Dimensions are used for carrier-based shipment processing and label generation,
    /// they are not used for rate calculation or checkout estimates. 
    /// The unit follows the store's dimension unit setting (e.g. cm).
    /// </summary>
    public decimal DefaultLength { get; set; }

    /// <summary>
    /// The default <c>CountryID</c> value sent to packeta.
    /// </summary>
    public int DefaultCountryId { get; set; }

    /// <summary>
    /// These two flags are stored here; whether dimensions are sent and whether cancellation
    /// deletes the parcel is decided by the code that reads them.
    /// </summary>
    public bool UseDimensions { get; set; }
    
    public bool DeleteOnCancel { get; set; }

    #region NopCommerce

    /// <summary>
    /// Label format for printing mode only.
    /// </summary>
    public LabelFormat LabelFormat { get; set;}

    /// <summary>
    /// Payment method system name for cash on delivery (COD).
    /// </summary>
    public string CashOnDeliveryPaymentMethod { get; set; }

    /// <summary>
    /// Checkout widget mode (Disabled/Enabled).
    /// </summary>
    public CheckoutWidgetMode CheckoutWidget { get; set; }

    /// <summary>
    /// When <see langword="true"/>, the order status will be set to <see cref="Nop.Core.Domain.Orders.OrderStatus.Complete"/>
    /// automatically once a shipment is confirmed with a dispatch carrier. Defaults to <see langword="false"/>
    /// so that order completion remains a deliberate store decision rather than a shipping side effect.
    /// </summary>
    public bool SetOrderCompletedOnCarrierSubmission { get; set; }

    #endregion

    #endregion
}
