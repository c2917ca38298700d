/*
 * Holds the DPD plugin's configuration as a nopCommerce settings object. It covers the geo API
 * URL, client number and API key, logging, default parcel weight and dimensions, and the payment
 * method treated as cash on delivery. It also holds the checkout widget mode, label format and
 * page layout, and whether carrier submission completes the order.
 */
using Fendalia.Plugin.Shipping.DPD.Core.Enums;
using Nop.Core.Configuration;

namespace Fendalia.Plugin.Shipping.DPD.Infrastructure.Settings;

public class DPDSettings : ISettings
{
    public bool ShippingEnabled { get; set; }

    /// <summary>
    /// Base URL of the DPD Geo API.
    /// </summary>
    public string GeoApiURL { get; set; }

    /// <summary>
    /// Client number for DPD Shipping API.
    /// </summary>
    public string ClientNumber { get; set; }

    public string ApiKey { get; set; }
    public bool AdvancedLoggingEnabled { get; set; }
    public int DefaultWeight { get; set; }
    public decimal DefaultHeight { get; set; }
    public decimal DefaultWidth { get; set; }
    public decimal DefaultLength { get; set; }
    public string CashOnDeliveryPaymentMethod { get; set; }

    public CheckoutWidgetMode CheckoutWidget { get; set; }

    public DpdLabelFormat LabelFormat { get; set; }

    public int LabelsOffset { get; set; }

    /// <summary>
    /// Starts at 1 when the settings object is created, while every other numeric field starts at
    /// 0.
    /// </summary>
    public int LabelsPerPage { get; set; } = 1;

    public bool SetOrderCompletedOnCarrierSubmission { get; set; }
}
