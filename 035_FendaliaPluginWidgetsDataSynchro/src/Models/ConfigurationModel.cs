/*
 * Settings model for the plugin, built on nopCommerce's BaseNopModel, holding the API address, an
 * order sync day count, the store scope with a per-store override flag, and a lowest-price
 * priority switch.
 */
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace Fendalia.Plugin.Widgets.DataSynchronization.Models
{
    public record ConfigurationModel : BaseNopModel
    {
        public string MS5ApiUrl { get; set; }
        public int OrderSyncDays { get; set; }
        public int ActiveStoreScopeConfiguration { get; set; }
        public bool OrderSyncDays_OverrideForStore { get; set; }

        [NopResourceDisplayName("Plugins.Fendalia.Plugin.Widgets.DataSynchronization.PriceList.LowestPricePriority")]
        public bool LowestPricePriority { get; set; }
    }
}
