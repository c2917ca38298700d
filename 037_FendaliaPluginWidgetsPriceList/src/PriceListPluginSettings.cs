/*
 * Holds the plugin's single setting, the lowest-price-priority flag, through the ISettings
 * mechanism.
 */
using Nop.Core.Configuration;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace Fendalia.Plugin.Widgets.PriceList;

public class PriceListPluginSettings : ISettings
{
    [NopResourceDisplayName("Plugins.Misc.PriceList.LowestPricePriority")]
    public bool LowestPricePriority { get; set; }
}
