/*
 * Supplies the base menu consumer with what it needs for this plugin's admin menu entry: the
 * assembly-derived system name, a localized title, the AddressAutocomplete Configure action and an
 * icon class.
 */
using Fendalia.Nop.MenuTemplate.Templates;
using Nop.Services.Localization;

namespace Fendalia.Plugin.Misc.AddressAutocomplete.Infrastructure.Events
{
    public class MenuItemEventConsumer(ILocalizationService localizationService) : BaseFendaliaMenuConsumer
    {
        private readonly ILocalizationService _localizationService = localizationService;

        protected override string PluginSystemName => AddressAutocompleteDefaults.PluginSystemName;

        /// <summary>
        /// Expression body, so the localized title is looked up again on every read.
        /// </summary>
        protected override string PluginTitle =>
            _localizationService.GetResourceAsync("Plugins.Misc.AddressAutocomplete.Menu.Title").Result;

        protected override string ConfigureController => "AddressAutocomplete";
        protected override string ConfigureAction => "Configure";

        protected override string IconClassName => "fas fa-puzzle-piece";
    }
}
