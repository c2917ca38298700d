/*
 * Supplies this plugin's admin menu entry values to the shared menu consumer base, pointing it at
 * the Configure action of SendGridController.
 */
using Fendalia.Nop.MenuTemplate.Templates;
using Nop.Services.Localization;

namespace Fendalia.Plugin.Misc.SendGrid.Events;

public class MenuItemEventConsumer : BaseFendaliaMenuConsumer
{
    private readonly ILocalizationService _localizationService;

    public MenuItemEventConsumer(ILocalizationService localizationService)
    {
        _localizationService = localizationService;
    }

    protected override string PluginSystemName => SendGridDefaults.PluginSystemName;
    /// <summary>
    /// Blocks on the async lookup so the resource text can be returned from a synchronous property.
    /// </summary>
    protected override string PluginTitle => _localizationService.GetResourceAsync($"Plugins.Misc.SendGrid.Menu.Title").Result;

    protected override string ConfigureController => "SendGrid";
    protected override string ConfigureAction => "Configure";
    
    protected override string IconClassName => "fas fa-paper-plane";
}
