/*
 * Holds the plugin's settings form: the active store scope and the lowest-price-priority flag,
 * whose label comes from a resource key.
 */
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace Fendalia.Plugin.Widgets.PriceList.Models.Configuration
{
    public record ConfigurationModel : BaseNopModel
    {
        public int ActiveStoreScopeConfiguration { get; set; }

        [NopResourceDisplayName("Plugins.Fendalia.Plugin.Widgets.PriceList.LowestPricePriority")]
        public bool LowestPricePriority { get; set; }
    }
}
