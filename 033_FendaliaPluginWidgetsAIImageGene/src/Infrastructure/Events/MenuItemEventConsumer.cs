/*
 * Fills in the values an inherited menu consumer base reads: the assembly name as system name, a
 * localized title, the Configure action of the AIImageGenerator controller as target, and a
 * paint-brush icon class.
 */
using Fendalia.Nop.MenuTemplate.Templates;
using Nop.Services.Localization;

namespace Fendalia.Plugin.Widgets.AIImageGenerator.Infrastructure.Events
{

    public class MenuItemEventConsumer(ILocalizationService localizationService) : BaseFendaliaMenuConsumer
    {
        private readonly ILocalizationService _localizationService = localizationService;

        protected override string PluginSystemName => AIImageGenereatorDefaults.PluginSystemName;
        /// <summary>
        /// The title is looked up again on every read of this property, waiting on the asynchronous
        /// lookup.
        /// </summary>
        protected override string PluginTitle => _localizationService.GetResourceAsync("Plugins.Widgets.AIImageGenerator.Menu.Title").Result;

        protected override string ConfigureController => "AIImageGenerator";
        protected override string ConfigureAction => "Configure";

        protected override string IconClassName => "fas fa-paint-brush";
    }
}
