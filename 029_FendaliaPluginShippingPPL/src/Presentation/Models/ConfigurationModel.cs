/*
 * Carries the PPL plugin's admin settings between a settings form and its controller as a
 * nopCommerce model, with each field label looked up from a locale resource key.
 * ActiveStoreScopeConfiguration names the store scope being edited, and the four _OverrideForStore
 * flags mark which paired values belong to that scope. Lists of payment methods, checkout widgets,
 * shipping options and warehouses travel with the chosen values so the form can render them.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using Fendalia.Nop.Shipping.Core.Enums;
using Fendalia.Plugin.Shipping.PPL.Core.Enums;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace Fendalia.Plugin.Shipping.PPL.Presentation.Models;

public record ConfigurationModel : BaseNopModel
{
    /// <summary>
    /// The override flags below are read against this scope.
    /// </summary>
    public int ActiveStoreScopeConfiguration { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.PPL.Fields.ShippingEnabled")]
    public bool ShippingEnabled { get; set; }
    /// <summary>
    /// Marks that ShippingEnabled is kept for the active store scope; ApiUrl, ClientID and
    /// ClientSecret repeat this pairing.
    /// </summary>
    public bool ShippingEnabled_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.PPL.Fields.ApiUrl")]
    public string? ApiUrl { get; set; }
    public bool ApiUrl_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.PPL.Fields.ClientID")]
    public string? ClientID { get; set; }
    public bool ClientID_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.PPL.Fields.ClientSecret")]
    public string? ClientSecret { get; set; }
    public bool ClientSecret_OverrideForStore { get; set; }

    /// <summary>
    /// Settings from here on have no override flag, so this model carries no per-store marker for
    /// them.
    /// </summary>
    [NopResourceDisplayName("Plugins.Shipping.PPL.Fields.AdvancedLogging")]
    public bool AdvancedLoggingEnabled { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.PPL.Fields.DefaultWeight")]
    public int DefaultWeight { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.PPL.Fields.DefaultHeight")]
    public decimal DefaultHeight { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.PPL.Fields.DefaultWidth")]
    public decimal DefaultWidth { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.PPL.Fields.DefaultLength")]
    public decimal DefaultLength { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.PPL.Fields.CashOnDeliveryPaymentMethod")]
    public string? CashOnDeliveryPaymentMethod { get; set; }
    /// <summary>
    /// Lists start empty rather than null, so a form can loop over them before they are filled.
    /// </summary>
    public IList<SelectListItem> AvailablePaymentMethods { get; set; } = new List<SelectListItem>();

    public IList<PPLShippingOptionModel> ShippingOptions { get; set; } = new List<PPLShippingOptionModel>();

    [NopResourceDisplayName("Plugins.Shipping.PPL.Fields.CheckoutWidget")]
    public CheckoutWidgetMode CheckoutWidget { get; set; }
    public IList<SelectListItem> AvailableCheckoutWidgets { get; set; } = new List<SelectListItem>();

    public IList<PPLWarehouseAddressItemModel> Warehouses { get; set; } = new List<PPLWarehouseAddressItemModel>();
    /// <summary>
    /// Nullable, so no selection stays null instead of 0.
    /// </summary>
    public int? DefaultWarehouseId { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.PPL.Fields.OrderCompletedOnCarrierSubmission")]
    public bool SetOrderCompletedOnCarrierSubmission { get; set; }
}
