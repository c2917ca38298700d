/*
 * Supplies the invoice plugin's values to BaseFendaliaMenuConsumer: its system name, a localized
 * title, the controller and action that open its configuration, and an icon class.
 */
using Fendalia.Nop.MenuTemplate.Templates;
using Nop.Services.Localization;


namespace Fendalia.Plugin.Misc.Invoice.Consumers
{
	public class MenuItemEventConsumer : BaseFendaliaMenuConsumer
	{
		private readonly ILocalizationService _localizationService;

		public MenuItemEventConsumer(ILocalizationService localizationService)
		{
			_localizationService = localizationService;
		}

		protected override string PluginSystemName => InvoiceDefaults.PluginSystemName;
		/// <summary>
		/// Blocks on the async resource lookup every time the title is read.
		/// </summary>
		protected override string PluginTitle => _localizationService.GetResourceAsync("Plugins.Misc.Invoice.Menu.Title").Result;
		protected override string ConfigureController => InvoiceDefaults.InvoiceAdminMenuItemSystemName;
		protected override string ConfigureAction => "Configure";
		protected override string IconClassName => "fas fa-box";
	}

}
