/*
 * Supplies the base menu consumer with what this plugin's menu item needs: the system name, a
 * localized title, the configure controller and action, and an icon class.
 */
using Fendalia.Nop.MenuTemplate.Templates;
using Nop.Services.Localization;

namespace Fendalia.Plugin.Misc.PairingPaymentsCeskaSporitelna.Infrastructure.Events;

public class MenuItemEventConsumer : BaseFendaliaMenuConsumer
{

    private readonly ILocalizationService _localizationService;

    public MenuItemEventConsumer(ILocalizationService localizationService)
    {
        _localizationService = localizationService;
    }

    protected override string PluginSystemName => PaymentEmailConfirmationDefaults.PluginSystemName;

    /// <summary>
    /// The title is resolved synchronously, by waiting on the async resource lookup, each time this
    /// property is read.
    /// </summary>
    protected override string PluginTitle => _localizationService.GetResourceAsync("Plugins.Misc.PairingPaymentsCeskaSporitelna.Menu.Title").Result;
            
    protected override string ConfigureController => "PaymentEmailConfirmation";

    protected override string ConfigureAction => "Configure";

    protected override string IconClassName => "fas fa-university";
}
