/*
 * Carries the public name and description of a shipping option for one language, and LanguageId
 * picks that language, so an editor binds one instance per language through ILocalizedLocaleModel.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace Fendalia.Plugin.Shipping.Packeta.Presentation.Models;

public record PacketaShippingOptionLocalizedModel : ILocalizedLocaleModel
{
    public int LanguageId { get; set; }
    
    [NopResourceDisplayName("Plugins.Shipping.Packeta.Fields.PublicName")]
    public string PublicName { get; set; }

    [NopResourceDisplayName("Plugins.Shipping.Packeta.Fields.PublicDescription")]
    public string PublicDescription { get; set; }
}
