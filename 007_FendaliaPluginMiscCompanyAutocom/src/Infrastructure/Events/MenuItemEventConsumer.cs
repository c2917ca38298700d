/*
 * Supplies the values that a shared admin-menu base consumer needs to add one entry for this
 * plugin: its system name, a localized title, an icon, and the controller and action the entry
 * opens.
 */
using Fendalia.Nop.MenuTemplate.Templates;
using Nop.Services.Localization;

namespace Fendalia.Plugin.Misc.CompanyAutocomplete.Infrastructure.Events
{
    /// <summary>
    /// Represents the plugin event consumer that handles creating menu items in admin menu
    /// </summary>
    public class MenuItemEventConsumer : BaseFendaliaMenuConsumer
    {
        private readonly ILocalizationService _localizationService;


        public MenuItemEventConsumer(ILocalizationService localizationService)
        {
            _localizationService = localizationService;
        }

        protected override string PluginSystemName { get { return CompanyAutocompleteDefaults.PluginSystemName; } }
        /// <summary>
        /// The title comes from a locale resource under the plugin's
        /// Plugins.Misc.CompanyAutocomplete prefix, which uninstall deletes.
        /// </summary>
        protected override string PluginTitle { get { return _localizationService.GetResourceAsync("Plugins.Misc.CompanyAutocomplete.Menu.Title").Result; } }
        /// <summary>
        /// Together with ConfigureAction this names the same admin route that
        /// GetConfigurationPageUrl builds.
        /// </summary>
        protected override string ConfigureController { get { return "CompanyAutocomplete"; } }
        protected override string ConfigureAction { get { return "Configure"; } }
        protected override string IconClassName { get { return "fas fa-puzzle-piece"; } }

    }
}
