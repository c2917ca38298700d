/*
 * Adds the plugin's entry to the admin menu through the shared base consumer, supplying its system
 * name, localized title, configure route and icon.
 */
using Fendalia.Nop.MenuTemplate.Templates;
using Nop.Services.Localization;

namespace Fendalia.Plugin.Misc.ElasticFulltextSearch.Infrastructure.Events
{
    public class MenuItemEventConsumer : BaseFendaliaMenuConsumer
    {
        private readonly ILocalizationService _localizationService;

        public MenuItemEventConsumer(ILocalizationService localizationService)
        {
            _localizationService = localizationService;
        }

        protected override string PluginSystemName => ElasticFulltextSearchDefaults.PluginSystemName;
        /// <summary>
        /// The property is synchronous, so the async resource lookup is waited on with .Result
        /// every time the title is read.
        /// </summary>
        protected override string PluginTitle => _localizationService.GetResourceAsync("Plugins.Misc.ElasticFulltextSearch.Menu.Title").Result;
        protected override string ConfigureController => "ElasticFulltextSearch";
        protected override string ConfigureAction => "Configure";
        protected override string IconClassName => "fas fa-search";
    }
}
