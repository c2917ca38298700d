using Nop.Core.Configuration;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace Fendalia.Plugin.Widgets.DataSynchronization.Shared.Infrastructure.Settings
{
    /// <summary>
    /// Settings for the data synchronization add-on, stored through the nopCommerce setting service
    /// as one ISettings group; install gives them their first values and uninstall deletes them
    /// together.
    /// </summary>
    public class DataSynchronizationSettings : ISettings
    {
        /// <summary>
        /// Base address of the external system's API; install saves it empty.
        /// </summary>
        public string MS5ApiUrl { get; set; }
        /// <summary>
        /// Number of days used by order synchronization; install sets it to 10.
        /// </summary>
        public int OrderSyncDays { get; set; }


        /// <summary>
        /// This display text key sits under the PriceList resource prefix rather than the
        /// DataSynchronization one used by the other settings.
        /// </summary>
        [NopResourceDisplayName("Plugins.Misc.PriceList.LowestPricePriority")]
        public bool LowestPricePriority { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether store synchronization is enabled
        /// </summary>
        [NopResourceDisplayName("Plugins.Misc.DataSynchronization.SynchronizationStoreEnabled")]
        public bool SynchronizationStoreEnabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether categories synchronization is enabled
        /// </summary>
        [NopResourceDisplayName("Plugins.Misc.DataSynchronization.SynchronizationCategoriesEnabled")]
        public bool SynchronizationCategoriesEnabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether customer synchronization is enabled
        /// </summary>
        [NopResourceDisplayName("Plugins.Misc.DataSynchronization.SynchronizationCustomersEnabled")]
        public bool SynchronizationCustomersEnabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether file synchronization is enabled
        /// </summary>
        [NopResourceDisplayName("Plugins.Misc.DataSynchronization.SynchronizationFilesEnabled")]
        public bool SynchronizationFilesEnabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether order synchronization is enabled
        /// </summary>
        [NopResourceDisplayName("Plugins.Misc.DataSynchronization.SynchronizationOrdersEnabled")]
        public bool SynchronizationOrdersEnabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether price list synchronization is enabled
        /// </summary>
        [NopResourceDisplayName("Plugins.Misc.DataSynchronization.SynchronizationPricelistsEnabled")]
        public bool SynchronizationPricelistsEnabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether product synchronization is enabled
        /// </summary>
        [NopResourceDisplayName("Plugins.Misc.DataSynchronization.SynchronizationProductsEnabled")]
        public bool SynchronizationProductsEnabled { get; set; }


        /// <summary>
        /// DEFAULT PAYMENT METHOD USED IN ORDERS
        /// </summary>
        [NopResourceDisplayName("Plugins.Misc.DataSynchronization.DefaultPaymentMethodId")]

        public string DefaultPaymentMethodId { get; set; }

        /// <summary>
        /// DEFAULT SHIPPING METHOD USED IN ORDERS
        /// </summary>
        [NopResourceDisplayName("Plugins.Misc.DataSynchronization.DefaultShippingMethodId")]

        public string DefaultShippingMethodId { get; set; }

        /// <summary>
        /// DEFAULT PRICELIST RECEIVED FROM MS IF NOT FOUND
        /// </summary>
        [NopResourceDisplayName("Plugins.Misc.DataSynchronization.DefaultPriceListId")]
        public string DefaultPriceListId { get; set; }
    }
}
