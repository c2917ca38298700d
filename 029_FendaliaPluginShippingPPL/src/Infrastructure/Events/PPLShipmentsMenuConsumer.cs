using Fendalia.Nop.Shipping.Infrastructure.Events;
using Nop.Services.Events;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Plugins;
using Nop.Web.Framework.Menu;

namespace Fendalia.Plugin.Shipping.PPL.Infrastructure.Events
{
    /// <summary>
    /// Represents a consumer for the admin menu creation event.
    /// </summary>
    public class PPLShipmentsMenuConsumer : BaseShippingShipmentsMenuConsumer
    {
        /// <summary>
        /// The menu title is looked up through the localization service.
        /// </summary>
        private readonly ILocalizationService _localizationService;

        /// <summary>
        /// Initializes a new instance of the <see cref="PPLShipmentsMenuConsumer"/> class.
        /// </summary>
        public PPLShipmentsMenuConsumer(
            ILocalizationService localizationService
        ) : base()
        {
            // The base consumer builds the menu entry from the overridden properties below.
            _localizationService = localizationService;
        }

        #region Properties

        /// <summary>
        /// Gets the system name of the plugin.
        /// </summary>
        protected override string PluginSystemName => PPLDefaults.PluginSystemName;

        /// <summary>
        /// Gets the title of the menu.
        /// </summary>
        protected override string MenuTitle =>
            _localizationService.GetResourceAsync("Plugins.Shipping.PPL.Menu.Shipments.Title").Result
            ?? "PPL zásilky";

        /// <summary>
        /// Gets the controller name for the shipments management.
        /// </summary>
        protected override string ControllerName => "PPLShipmentManagement";

        /// <summary>
        /// Gets the icon class name.
        /// </summary>
        protected override string IconClassName => "fas fa-shipping-fast";

        #endregion
    }

}
