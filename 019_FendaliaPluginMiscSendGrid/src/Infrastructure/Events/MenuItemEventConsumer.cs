/*
 * Supplies the values that the inherited menu consumer uses to add an admin menu entry for this
 * plugin: the plugin's system name, a localized title, the SendGrid controller's Configure action
 * and an icon class.
 */
using Fendalia.Nop.MenuTemplate.Templates;
using Nop.Services.Events;
using Nop.Services.Localization;

namespace Fendalia.Plugin.Misc.SendGrid.Infrastructure.Events;

public class MenuItemEventConsumer : BaseFendaliaMenuConsumer
{
    private readonly ILocalizationService _localizationService;

    public MenuItemEventConsumer(ILocalizationService localizationService)
    {
        _localizationService = localizationService;
    }

    protected override string PluginSystemName => SendGridDefaults.PluginSystemName;
    /// <summary>
    /// The title is read from a locale resource under the Plugins.Misc.SendGrid prefix, which
    /// uninstall deletes along with the plugin's other strings.
    /// </summary>
    protected override string PluginTitle => _localizationService.GetResourceAsync("Plugins.Misc.SendGrid.Menu.Title").Result;
    protected override string ConfigureController => "SendGrid";
    protected override string ConfigureAction => "Configure";
    protected override string IconClassName => "fas fa-paper-plane";
}
