/*
 * Feeds the Fendalia admin menu base class with this plugin's system name, localized title, icon
 * class and the SynchroCore/Configure route.
 */
using Fendalia.Nop.MenuTemplate.Templates;
using Nop.Services.Localization;

namespace Fendalia.Plugin.Misc.S5SynchroCore.Events;

	public class MenuItemEventConsumer : BaseFendaliaMenuConsumer
	{
		private readonly ILocalizationService _localizationService;

		public MenuItemEventConsumer(ILocalizationService localizationService)
		{
			_localizationService = localizationService;
		}

		protected override string PluginSystemName => CreateApiRequestDefaults.PluginSystemName;
		/// <summary>
		/// Resolved by blocking on the async resource lookup each time the property is read.
		/// </summary>
		protected override string PluginTitle => _localizationService.GetResourceAsync("Plugins.Misc.S5SynchroCore.Menu.Title").Result;
		protected override string ConfigureController => "SynchroCore";
		protected override string ConfigureAction => "Configure";
		protected override string IconClassName => "fas fa-sync";
}
