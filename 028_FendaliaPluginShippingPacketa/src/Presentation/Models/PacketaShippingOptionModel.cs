/*
 * Edits one shipping option: its names, ordering, enabled and pickup flags, weight and order-total
 * limits, dimension formula, target country and price, plus one localized name and description per
 * language in Locales.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Nop.Web.Framework.Mvc.ModelBinding;
using Nop.Web.Framework.Models;
using Fendalia.Plugin.Shipping.Packeta.Services.Helpers;

namespace Fendalia.Plugin.Shipping.Packeta.Presentation.Models;

/// <summary>
/// BaseNopEntityModel supplies the Id that ties this model to a stored option, and being a record
/// gives it value-based equality.
/// </summary>
public record PacketaShippingOptionModel : BaseNopEntityModel, ILocalizedModel<PacketaShippingOptionLocalizedModel>
{
    #region Ctor

    /// <summary>
    /// Creating the list here means Locales is never null after construction, so views and mapping
    /// code can loop over it even when no languages are added.
    /// </summary>
    public PacketaShippingOptionModel()
    {
        Locales = new List<PacketaShippingOptionLocalizedModel>();
    }

    #endregion

    #region Properties

    public IList<PacketaShippingOptionLocalizedModel> Locales { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.Packeta.Fields.InternalName")]
    public string InternalName { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.Packeta.Fields.PublicName")]
    public string PublicName { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.Packeta.Fields.PublicDescription")]
    public string PublicDescription { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.Packeta.Fields.DisplayOrder")]
    public int DisplayOrder { get; set; }

    /// <summary>
    /// Unlike DisplayOrder, SortOrder is nullable, so the model can carry "not set" separately from
    /// 0.
    /// </summary>
    [NopResourceDisplayName("Plugins.Shipping.Packeta.Fields.SortOrder")]
    public int? SortOrder { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.Packeta.Fields.Enabled")]
    public bool Enabled { get; set; }

    /// <summary>
    /// The property name (PickupPoint) differs from its resource key (IsPickupPoint), so searching
    /// for one will not find the other.
    /// </summary>
    [NopResourceDisplayName("Plugins.Shipping.Packeta.Fields.IsPickupPoint")]
    public bool PickupPoint { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.Packeta.Fields.RequireDropoffCapability")]
    public bool RequireDropoffCapability { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.Packeta.Fields.IgnoreWeightInWidget")]
    public bool IgnoreWeightInWidget { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.Packeta.Fields.AlwaysShow")]
    public bool AlwaysShow { get; set; }

    /// <summary>
    /// These limits are nullable and bound through DecimalModelBinder from the plugin's helpers
    /// instead of the default binder, so the model can hold an unset limit.
    /// </summary>
    [NopResourceDisplayName("Plugins.Shipping.Packeta.Fields.MinWeight")]
    [ModelBinder(BinderType = typeof(DecimalModelBinder))]
    public decimal? MinWeight { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.Packeta.Fields.MaxWeight")]
    [ModelBinder(BinderType = typeof(DecimalModelBinder))]
    public decimal? MaxWeight { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.Packeta.Fields.MinOrderTotal")]
    [ModelBinder(BinderType = typeof(DecimalModelBinder))]
    public decimal? MinOrderTotal { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.Packeta.Fields.MaxOrderTotal")]
    [ModelBinder(BinderType = typeof(DecimalModelBinder))]
    public decimal? MaxOrderTotal { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.Packeta.Fields.AllowedDimensionsFormula")]
    public string AllowedDimensionsFormula { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.Packeta.Fields.TargetCountry")]
    public string TargetCountryIso2 { get; set; }

    /// <summary>
    /// Price is not nullable, so it defaults to 0 when nothing is bound, even though it uses the
    /// same binder as the limits.
    /// </summary>
    [NopResourceDisplayName("Plugins.Shipping.Packeta.Fields.Price")]
    [ModelBinder(BinderType = typeof(DecimalModelBinder))]
    public decimal Price { get; set; }
    /// <summary>
    /// This has no resource label or binder attribute, unlike the other properties, and nothing in
    /// this class derives it from TargetCountryIso2.
    /// </summary>
    public string CountryDisplayName { get; set; }

    #endregion
}
