/*
 * Adds this plugin's entry to the admin menu through the shared base consumer. The entry gets the
 * plugin's system name, a localized title, the ImportShoptet/Configure route and an icon class.
 */
using Fendalia.Nop.MenuTemplate.Templates;
using Nop.Services.Localization;

namespace Fendalia.Plugin.Misc.ImportShoptet.Events;
public class MenuItemEventConsumer : BaseFendaliaMenuConsumer
{
    private readonly ILocalizationService _localizationService;
    public MenuItemEventConsumer(ILocalizationService localizationService) : base()
    {
        _localizationService = localizationService;
    }

    protected override string PluginSystemName => ImportShoptetDefaults.PluginSystemName;
    /// <summary>
    /// The title is looked up again each time it is read, blocking until the async lookup
    /// completes.
    /// </summary>
    protected override string PluginTitle => _localizationService.GetResourceAsync("Plugins.Misc.ImportShoptet.Import.Title").Result;
    protected override string ConfigureController => "ImportShoptet";
    protected override string ConfigureAction => "Configure";
    protected override string IconClassName => "fas fa-search";
}
