/*
 * Holds one language's public name and description for a PPL shipping option, keyed by LanguageId.
 */
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace Fendalia.Plugin.Shipping.PPL.Presentation.Models;

public record PPLShippingOptionLocalizedModel : ILocalizedLocaleModel
{
    public int LanguageId { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.PPL.Fields.PublicName")]
    public string PublicName { get; set; } = null!;

    [NopResourceDisplayName("Plugins.Shipping.PPL.Fields.PublicDescription")]
    public string PublicDescription { get; set; } = null!;
}
