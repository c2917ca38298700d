using Fendalia.Nop.MenuTemplate.Templates;
using Nop.Services.Localization;

namespace Fendalia.Plugin.Shipping.Packeta.Consumers;

/// <summary>
/// Packeta
/// </summary>
public class MenuItemEventConsumer : BaseFendaliaMenuConsumer
{
	private readonly ILocalizationService _localizationService;

	/// <summary>
	/// Adds the Packeta entry to the shared admin menu; it points at the Packeta controller's
	/// Configure action.
	/// </summary>
	public MenuItemEventConsumer(ILocalizationService localizationService)
	{
		this._localizationService = localizationService;

	}

	/// <summary>
	/// Gets the plugin system name
	/// </summary>
	protected override string PluginSystemName => PacketaDefaults.PluginSystemName;

	/// <summary>
	/// Gets the plugin title
	/// </summary>
	protected override string PluginTitle => _localizationService.GetResourceAsync("Plugins.Shipping.Packeta.Menu.Title").Result;

	/// <summary>
	/// Gets the configure controller name
	/// </summary>
	protected override string ConfigureController => PacketaDefaults.PacketaAdminMenuItemSystemName;

	/// <summary>
	/// Gets the configure action name
	/// </summary>
	protected override string ConfigureAction => "Configure";

	/// <summary>
	/// Gets the icon for the plugin
	/// </summary>
	protected override string IconClassName => "fas fa-box";
}
