/*
 * Persisted plugin settings: the install step saves them through the setting service and the
 * uninstall step deletes them.
 */
using Nop.Core.Configuration;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace Fendalia.Plugin.Widgets.DataSynchronization
{
    /// <summary>
    /// Configuration settings for data synchronization
    /// </summary>
    public class DataSynchronizationSettings : ISettings
    {
        public string MS5ApiUrl { get; set; }

        /// <summary>
        /// Install sets this to 10.
        /// </summary>
        public int OrderSyncDays { get; set; }

        [NopResourceDisplayName("Plugins.Misc.PriceList.LowestPricePriority")]
        public bool LowestPricePriority { get; set; }
    }
}
