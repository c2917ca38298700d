/*
 * Supplies the values the base menu consumer needs for this plugin's admin menu entry, which
 * points at the Configure action of ScheduledTaskPluginController and shows a clock icon.
 */
using Nop.Services.Localization;
using Fendalia.Nop.MenuTemplate.Templates;

namespace Fendalia.Plugin.Misc.SynchroScheduledTask.Events;
public class MenuItemEventConsumer : BaseFendaliaMenuConsumer
{
    private readonly ILocalizationService _localizationService;

    public MenuItemEventConsumer(ILocalizationService localizationService)
    {
        _localizationService = localizationService;
    }

    protected override string PluginSystemName => ScheduledTaskPluginDefaults.PluginSystemName;

    /// <summary>
    /// The localized title is read by blocking on the async call each time the property is used.
    /// </summary>
    protected override string PluginTitle => _localizationService.GetResourceAsync("Plugins.Misc.SynchroScheduledTask.Menu.Title").Result;
    
    protected override string ConfigureController => "ScheduledTaskPlugin";

    protected override string ConfigureAction => "Configure";

    protected override string IconClassName => "fas fa-clock";
}
