/*
 * Holds one shipping option as edited in the admin UI. Each NopResourceDisplayName attribute takes
 * the field's label from a locale resource key, and decimal fields use DecimalModelBinder to parse
 * posted values. The main record carries the default public name and description. Locales holds
 * per-language overrides of those two texts, each keyed by LanguageId, through nopCommerce's
 * ILocalizedModel contract.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc;
using Nop.Web.Framework;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;
using Fendalia.Nop.Shipping.Helpers;

namespace Fendalia.Plugin.Shipping.Geis.Models;

/// <summary>
/// One language's override of the public name and description; LanguageId says which language the
/// texts belong to.
/// </summary>
public record GeisShippingOptionLocalizedModel : ILocalizedLocaleModel
{
    public int LanguageId { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.Geis.Fields.PublicName")]
    public string? PublicName { get; set; } = null!;

    [NopResourceDisplayName("Plugins.Shipping.Geis.Fields.PublicDescription")]
    public string? PublicDescription { get; set; } = null!;
}

public record GeisShippingOptionModel : BaseNopEntityModel, ILocalizedModel<GeisShippingOptionLocalizedModel>
{
    public GeisShippingOptionModel() 
    {
        // The property initializer runs before this body, so Locales starts as an empty list
        // rather than null and callers can add entries at once.
        Locales = new List<GeisShippingOptionLocalizedModel>();
    }

    public IList<GeisShippingOptionLocalizedModel> Locales { get; set; } = null!;


    [NopResourceDisplayName("Plugins.Shipping.Geis.Fields.InternalName")]
    public string InternalName { get; set; } = null!;

    [NopResourceDisplayName("Plugins.Shipping.Geis.Fields.PublicName")]
    public string? PublicName { get; set; } = null!;

    [NopResourceDisplayName("Plugins.Shipping.Geis.Fields.PublicDescription")]
    public string? PublicDescription { get; set; } = null!;

    /// <summary>
    /// Plain int; it is 0 when the form does not post it.
    /// </summary>
    [NopResourceDisplayName("Plugins.Shipping.Geis.Fields.DisplayOrder")]
    public int DisplayOrder { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.Geis.Fields.Enabled")]
    public bool Enabled { get; set; }
        
    [NopResourceDisplayName("Plugins.Shipping.Geis.Fields.IsPickupPoint")]
    public bool PickupPoint { get; set; }

    /// <summary>
    /// The four weight and order-total bounds are nullable, so an empty form field binds to null
    /// rather than 0.
    /// </summary>
    [NopResourceDisplayName("Plugins.Shipping.Geis.Fields.MinWeight")]
    [ModelBinder(BinderType = typeof(DecimalModelBinder))]
    public decimal? MinWeight { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.Geis.Fields.MaxWeight")]
    [ModelBinder(BinderType = typeof(DecimalModelBinder))]
    public decimal? MaxWeight { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.Geis.Fields.MinOrderTotal")]
    [ModelBinder(BinderType = typeof(DecimalModelBinder))]
    public decimal? MinOrderTotal { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.Geis.Fields.MaxOrderTotal")]
    [ModelBinder(BinderType = typeof(DecimalModelBinder))]
    public decimal? MaxOrderTotal { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.Geis.Fields.AllowedDimensionsFormula")]
    public string AllowedDimensionsFormula { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.Geis.Fields.TargetCountry")]
    public string TargetCountryIso2 { get; set; } = null!;

    /// <summary>
    /// The four zone prices are non-nullable decimals, so a price missing from the form binds to 0.
    /// </summary>
    [NopResourceDisplayName("Plugins.Shipping.Geis.Fields.Zone1Price")]
    [ModelBinder(BinderType = typeof(DecimalModelBinder))]
    public decimal Zone1Price { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.Geis.Fields.Zone2Price")]
    [ModelBinder(BinderType = typeof(DecimalModelBinder))]
    public decimal Zone2Price { get; set; }
    
    [NopResourceDisplayName("Plugins.Shipping.Geis.Fields.Zone3Price")]
    [ModelBinder(BinderType = typeof(DecimalModelBinder))]
    public decimal Zone3Price { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.Geis.Fields.Zone4Price")]
    [ModelBinder(BinderType = typeof(DecimalModelBinder))]
    public decimal Zone4Price { get; set; }
}
