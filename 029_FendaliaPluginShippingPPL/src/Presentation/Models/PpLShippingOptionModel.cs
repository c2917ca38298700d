/*
 * Admin form model for one PPL shipping option, a record built on nopCommerce's entity model with
 * per-language variants in Locales. Display names come from Plugins.Shipping.PPL.Fields resource
 * keys. Every decimal field binds through DecimalModelBinder instead of the default binder. The
 * weight and order-total bounds are nullable so the form can leave them empty.
 */
using Fendalia.Nop.Shipping.Presentation.Models;
using Fendalia.Plugin.Shipping.PPL.Services.Helpers;
using Microsoft.AspNetCore.Mvc;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace Fendalia.Plugin.Shipping.PPL.Presentation.Models;
public record PPLShippingOptionModel : BaseNopEntityModel, ILocalizedModel<PPLShippingOptionLocalizedModel>
{
    public PPLShippingOptionModel()
    {
        // Starting with an empty list means code that fills or reads locales never meets null.
        Locales = [];
    }

    public IList<PPLShippingOptionLocalizedModel> Locales { get; set; }


    [NopResourceDisplayName("Plugins.Shipping.PPL.Fields.InternalName")]
    public string InternalName { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.PPL.Fields.PublicName")]
    public string PublicName { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.PPL.Fields.PublicDescription")]
    public string PublicDescription { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.PPL.Fields.DisplayOrder")]
    public int DisplayOrder { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.PPL.Fields.Enabled")]
    public bool Enabled { get; set; }

    /// <summary>
    /// The property name differs from its resource key, IsPickupPoint; views and mappings must
    /// refer to PickupPoint.
    /// </summary>
    [NopResourceDisplayName("Plugins.Shipping.PPL.Fields.IsPickupPoint")]
    public bool PickupPoint { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.PPL.Fields.AllowBoxDelivery")]
    public bool AllowBoxDelivery { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.PPL.Fields.MinWeight")]
    [ModelBinder(BinderType = typeof(DecimalModelBinder))]
    public decimal? MinWeight { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.PPL.Fields.MaxWeight")]
    [ModelBinder(BinderType = typeof(DecimalModelBinder))]
    public decimal? MaxWeight { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.PPL.Fields.MinOrderTotal")]
    [ModelBinder(BinderType = typeof(DecimalModelBinder))]
    public decimal? MinOrderTotal { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.PPL.Fields.MaxOrderTotal")]
    [ModelBinder(BinderType = typeof(DecimalModelBinder))]
    public decimal? MaxOrderTotal { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.PPL.Fields.AllowedDimensionsFormula")]
    public string AllowedDimensionsFormula { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.PPL.Fields.TargetCountry")]
    public string TargetCountryIso2 { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.PPL.Fields.Price")]
    [ModelBinder(BinderType = typeof(DecimalModelBinder))]
    public decimal Price { get; set; }
}
