/*
 * Holds the values shown and posted by the DPD plugin's admin configuration form. Scalar
 * properties carry the chosen settings. Parallel SelectListItem lists supply the dropdown choices
 * for payment method, checkout widget and label format. Four settings have a companion
 * _OverrideForStore flag, which works with ActiveStoreScopeConfiguration in nopCommerce's
 * per-store settings pattern.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using Fendalia.Plugin.Shipping.DPD.Core.Enums;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace Fendalia.Plugin.Shipping.DPD.Presentation.Models;

/// <summary>
/// Represents configuration model
/// </summary>
public record ConfigurationModel : BaseNopModel
{
    #region Ctor

    /// <summary>
    /// Gives every collection an empty list, so code that enumerates a freshly built model meets no
    /// null.
    /// </summary>
    public ConfigurationModel()
    {
        AvailablePaymentMethods = new List<SelectListItem>();
        ShippingOptions = new List<DPDShippingOptionModel>();
        AvailableCheckoutWidgets = new List<SelectListItem>();
        Warehouses = new List<DPDWarehouseAddressItemModel>();
        AvailableLabelFormats = new List<SelectListItem>();
    }

    #endregion

    #region Properties

    /// <summary>
    /// The store scope the form is bound to; the _OverrideForStore flags below are read relative to
    /// this scope.
    /// </summary>
    public int ActiveStoreScopeConfiguration { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.DPD.Fields.ShippingEnabled")]
    public bool ShippingEnabled { get; set; }
    /// <summary>
    /// True when the selected store keeps its own ShippingEnabled value instead of the shared one.
    /// </summary>
    public bool ShippingEnabled_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.DPD.Fields.GeoApiURL")]
    public string GeoApiURL { get; set; }
    public bool GeoApiURL_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.DPD.Fields.ClientNumber")]
    public string ClientNumber { get; set; }
    public bool ClientNumber_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.DPD.Fields.ApiKey")]
    public string ApiKey { get; set; }
    public bool ApiKey_OverrideForStore { get; set; }

    /// <summary>
    /// From here on, settings have no override flag, so the model holds one value for each whatever
    /// the store scope.
    /// </summary>
    [NopResourceDisplayName("Plugins.Shipping.DPD.Fields.AdvancedLogging")]
    public bool AdvancedLoggingEnabled { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.DPD.Fields.DefaultWeight")]
    public int DefaultWeight { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.DPD.Fields.DefaultHeight")]
    public decimal DefaultHeight { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.DPD.Fields.DefaultWidth")]
    public decimal DefaultWidth { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.DPD.Fields.DefaultLength")]
    public decimal DefaultLength { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.DPD.Fields.CashOnDeliveryPaymentMethod")]
    public string CashOnDeliveryPaymentMethod { get; set; }
    /// <summary>
    /// Dropdown options; the Value of the chosen item binds back to CashOnDeliveryPaymentMethod as
    /// a string.
    /// </summary>
    public IList<SelectListItem> AvailablePaymentMethods { get; set; }

    public IList<DPDShippingOptionModel> ShippingOptions { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.DPD.Fields.CheckoutWidget")]
    public CheckoutWidgetMode CheckoutWidget { get; set; }
    /// <summary>
    /// Options for CheckoutWidget; a posted Value must be a CheckoutWidgetMode name or number to
    /// bind to the enum.
    /// </summary>
    public IList<SelectListItem> AvailableCheckoutWidgets { get; set; }

    public IList<DPDWarehouseAddressItemModel> Warehouses { get; set; }
    /// <summary>
    /// Nullable, so "no default warehouse" can be represented; Warehouses holds the candidates.
    /// </summary>
    public int? DefaultWarehouseId { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.DPD.Fields.LabelFormatId")]
    public int LabelFormatId { get; set; }
    /// <summary>
    /// Choices whose Value must be an integer string to bind to LabelFormatId.
    /// </summary>
    public IList<SelectListItem> AvailableLabelFormats { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.DPD.Fields.LabelsPerPage")]
    public int LabelsPerPage { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.DPD.Fields.LabelsOffset")]
    public int LabelsOffset { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.DPD.Fields.OrderCompletedOnCarrierSubmission")]
    public bool SetOrderCompletedOnCarrierSubmission { get; set; }

    #endregion
}
