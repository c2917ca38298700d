/*
 * Fills in a base menu consumer with this plugin's details: its system name, a localized title,
 * the admin GeneralExport Configure action as the link target, and an icon class.
 */
using Fendalia.Nop.MenuTemplate.Templates;
using Nop.Core.Events;
using Nop.Services.Localization;

namespace Fendalia.Plugin.Misc.GeneralExport.Events
{
    /// <summary>
    /// Represents "Menu item created" event consumer
    /// </summary>
    public class MenuItemEventConsumer : BaseFendaliaMenuConsumer
    {
        #region Fields

        private readonly ILocalizationService _localizationService;

        #endregion

        #region Ctor

        public MenuItemEventConsumer(ILocalizationService localizationService)
        {
            _localizationService = localizationService;
        }

        #endregion

        #region Properties

        protected override string PluginSystemName => GeneralExportDefaults.PluginSystemName;

        /// <summary>
        /// The title is looked up by blocking on the async localization call each time the property
        /// is read.
        /// </summary>
        protected override string PluginTitle =>
            _localizationService.GetResourceAsync("Plugins.Misc.GeneralExport.Menu.Title").Result;

        /// <summary>
        /// These two values point to the admin GeneralExportController and its Configure action.
        /// </summary>
        protected override string ConfigureController => "GeneralExport";

        protected override string ConfigureAction => "Configure";

        protected override string IconClassName => "fas fa-file-export";

        #endregion
    }
}
