/*
 * Holds the plugin's settings for an edit form as a nopCommerce model record: scalar settings,
 * most labeled by a localized resource key, plus list properties that supply dropdown choices or
 * rows shown alongside them. The first four settings each have a matching _OverrideForStore flag
 * that works with ActiveStoreScopeConfiguration for per-store values, and the remaining settings
 * have no such flag. The constructor fills all six collections with empty lists.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Mvc.ModelBinding;
using Nop.Web.Framework.Models;
using Fendalia.Plugin.Shipping.Packeta.Core.Enums;

namespace Fendalia.Plugin.Shipping.Packeta.Presentation.Models;

/// <summary>
/// Represents a plugin configuration model
/// </summary>
public record ConfigurationModel : BaseNopModel
{
    #region Ctor

    /// <summary>
    /// Starting every collection as an empty list lets callers add items or iterate without null
    /// checks, while strings such as ApiUrl and ApiKey still start as null.
    /// </summary>
    public ConfigurationModel()
    {
        AvailableCountries = new List<SelectListItem>();
        AvailableLabelFormats = new List<SelectListItem>();
        AvailablePaymentMethods = new List<SelectListItem>();
        ShippingOptions = new List<PacketaShippingOptionModel>();
        AvailableCheckoutWidgets = new List<SelectListItem>();
        Warehouses = new List<PacketaWarehouseAddressItemModel>();
    }

    #endregion

    /// <summary>
    /// Store scope the form is editing, read together with the _OverrideForStore flags.
    /// </summary>
    public int ActiveStoreScopeConfiguration { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.Packeta.Fields.ShippingEnabled")]
    public bool ShippingEnabled { get; set; }
    /// <summary>
    /// Set when the value above is kept for the current store scope rather than only as the shared
    /// setting.
    /// </summary>
    public bool ShippingEnabled_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.Packeta.Fields.ApiUrl")]
    public string ApiUrl { get; set; }
    public bool ApiUrl_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.Packeta.Fields.ApiKey")]
    public string ApiKey { get; set; }
    public bool ApiKey_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.Packeta.Fields.ApiPassword")]
    public string ApiPassword { get; set; }
    public bool ApiPassword_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.Packeta.Fields.ShopIdentifier")]
    public string ShopIdentifier { get; set; }
    public bool ShopIdentifier_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.Packeta.Fields.AdvancedLogging")]
    public bool AdvancedLoggingEnabled { get; set; }

    /// <summary>
    /// Weight is a whole number, while the three dimensions below are decimals.
    /// </summary>
    [NopResourceDisplayName("Plugins.Shipping.Packeta.Fields.DefaultWeight")]
    public int DefaultWeight { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.Packeta.Fields.DefaultHeight")]
    public decimal DefaultHeight { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.Packeta.Fields.DefaultWidth")]
    public decimal DefaultWidth { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.Packeta.Fields.DefaultLength")]
    public decimal DefaultLength { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.Packeta.Fields.DefaultCountryId")]
    public int DefaultCountryId { get; set; }
    /// <summary>
    /// Choices for DefaultCountryId, which stays 0 until a value is assigned.
    /// </summary>
    public IList<SelectListItem> AvailableCountries { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.Packeta.Fields.UseDimensions")]
    public bool UseDimensions { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.Packeta.Fields.DeleteOnCancel")]
    public bool DeleteOnCancel { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.Packeta.Fields.LabelFormat")]
    public LabelFormat LabelFormat { get; set; }
    public IList<SelectListItem> AvailableLabelFormats { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.Packeta.Fields.CashOnDeliveryPaymentMethod")]
    public string CashOnDeliveryPaymentMethod { get; set; }
    public IList<SelectListItem> AvailablePaymentMethods { get; set; }

    /// <summary>
    /// Rows of per-option data rather than a dropdown source, and without a display resource key.
    /// </summary>
    public IList<PacketaShippingOptionModel> ShippingOptions { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.Packeta.Fields.CheckoutWidget")]
    public CheckoutWidgetMode CheckoutWidget { get; set; }
    public IList<SelectListItem> AvailableCheckoutWidgets { get; set; }

    public IList<PacketaWarehouseAddressItemModel> Warehouses { get; set; }

    /// <summary>
    /// Nullable, so "no default warehouse" can be told apart from any warehouse id listed in
    /// Warehouses.
    /// </summary>
    public int? DefaultWarehouseId { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.Packeta.Fields.OrderCompletedOnCarrierSubmission")]
    public bool SetOrderCompletedOnCarrierSubmission { get; set; }
}
