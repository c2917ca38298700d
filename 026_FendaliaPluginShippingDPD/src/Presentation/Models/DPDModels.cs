/*
 * Holds the view models for editing DPD shipping options in the admin. One option model carries
 * the internal name, public texts, display order, availability flags, weight and order-total
 * limits, a dimensions formula, a target country and a price. It also holds a list of per-language
 * entries for the name and description, following nopCommerce's localized-model pattern. Field
 * labels come from localization resource keys through NopResourceDisplayName.
 */
using Fendalia.Plugin.Shipping.DPD.Services.Helpers;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace Fendalia.Plugin.Shipping.DPD.Presentation.Models;

/// <summary>
/// Each entry holds one language's version of the public name and description. LanguageId selects
/// the language.
/// </summary>
public record DPDShippingOptionLocalizedModel : ILocalizedLocaleModel
{
    public int LanguageId { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.DPD.Fields.PublicName")]
    public string? PublicName { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.DPD.Fields.PublicDescription")]
    public string? PublicDescription { get; set; }
}

public record DPDShippingOptionModel : BaseNopEntityModel, ILocalizedModel<DPDShippingOptionLocalizedModel>
{
    #region Ctor

    /// <summary>
    /// Locales starts as an empty list, so views and binding code can add entries without a null
    /// check.
    /// </summary>
    public DPDShippingOptionModel() => Locales = [];

    #endregion

    #region Properties

    public IList<DPDShippingOptionLocalizedModel> Locales { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.DPD.Fields.InternalName")]
    public string? InternalName { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.DPD.Fields.PublicName")]
    public string? PublicName { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.DPD.Fields.PublicDescription")]
    public string? PublicDescription { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.DPD.Fields.DisplayOrder")]
    public int DisplayOrder { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.DPD.Fields.Enabled")]
    public bool Enabled { get; set; }

    /// <summary>
    /// The label uses the IsPickupPoint key, but form fields bind by the property name PickupPoint.
    /// </summary>
    [NopResourceDisplayName("Plugins.Shipping.DPD.Fields.IsPickupPoint")]
    public bool PickupPoint { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.DPD.Fields.AllowBoxDelivery")]
    public bool AllowBoxDelivery { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.DPD.Fields.ForbidCashOnDeliveryPaymentMethod")]
    public bool ForbidCashOnDeliveryPaymentMethod { get; set; }

    /// <summary>
    /// All decimal fields use the custom DecimalModelBinder instead of the default binder.
    /// </summary>
    [NopResourceDisplayName("Plugins.Shipping.DPD.Fields.MinWeight")]
    [ModelBinder(BinderType = typeof(DecimalModelBinder))]
    public decimal? MinWeight { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.DPD.Fields.MaxWeight")]
    [ModelBinder(BinderType = typeof(DecimalModelBinder))]
    public decimal? MaxWeight { get; set; }

    /// <summary>
    /// The weight and order-total limits are nullable, so they can stay unset. Price below is a
    /// plain decimal and always holds a value.
    /// </summary>
    [NopResourceDisplayName("Plugins.Shipping.DPD.Fields.MinOrderTotal")]
    [ModelBinder(BinderType = typeof(DecimalModelBinder))]
    public decimal? MinOrderTotal { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.DPD.Fields.MaxOrderTotal")]
    [ModelBinder(BinderType = typeof(DecimalModelBinder))]
    public decimal? MaxOrderTotal { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.DPD.Fields.AllowedDimensionsFormula")]
    public string? AllowedDimensionsFormula { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.DPD.Fields.TargetCountry")]
    public string? TargetCountryIso2 { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.DPD.Fields.Price")]
    [ModelBinder(BinderType = typeof(DecimalModelBinder))]
    public decimal Price { get; set; }

    #endregion
}
