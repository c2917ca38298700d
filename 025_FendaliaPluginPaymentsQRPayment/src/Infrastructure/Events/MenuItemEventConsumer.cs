/*
 * Adds this plugin's entry to the admin menu through the shared menu consumer base. The entry is
 * described by the plugin system name, a localized title, the controller and action of the
 * configuration page, and an icon class.
 */
using Nop.Services.Localization;
using Fendalia.Nop.MenuTemplate.Templates;

namespace Fendalia.Plugin.Payments.QRPayment.Infrastructure.Events;

/// <summary>
/// Отработка события построения меню
/// </summary>
public class MenuItemEventConsumer : BaseFendaliaMenuConsumer
{

    #region Fields

    private readonly ILocalizationService _localizationService;

    #endregion

    #region Properties

    protected override string PluginSystemName => QRPaymentDefaults.PluginSystemName;

    /// <summary>
    /// Each read of the title performs the localized resource lookup and blocks until the async
    /// call completes.
    /// </summary>
    protected override string PluginTitle => _localizationService.GetResourceAsync("Plugins.Payments.QRPayment.Menu.Title").Result;

    protected override string ConfigureController => "QRPayment";

    protected override string ConfigureAction => "Configure";

    protected override string IconClassName => "fas fa-qrcode";

    #endregion

    #region Ctor

    public MenuItemEventConsumer(ILocalizationService localizationService)
    {
        _localizationService = localizationService;
    }

    #endregion

}
