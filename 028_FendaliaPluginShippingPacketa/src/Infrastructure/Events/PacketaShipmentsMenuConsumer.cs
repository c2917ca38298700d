/*
 * Supplies Packeta-specific values to the shared base menu consumer: the plugin system name, a
 * localized menu title, the controller name and the icon class.
 */
using Fendalia.Nop.Shipping.Infrastructure.Events;
using Nop.Core;
using Nop.Core.Domain.Common;
using Nop.Services.Localization;

namespace Fendalia.Plugin.Shipping.Packeta.Infrastructure.Events;

public class PacketaShipmentsMenuConsumer : BaseShippingShipmentsMenuConsumer
{
    private readonly ILocalizationService _localizationService;

    public PacketaShipmentsMenuConsumer(ILocalizationService localizationService)
    {
        _localizationService = localizationService;
    }

    protected override string PluginSystemName => PacketaDefaults.PluginSystemName;

    /// <summary>
    /// Waits synchronously on the localization lookup, since the property is not async. A null
    /// result falls back to the hard-coded title.
    /// </summary>
    protected override string MenuTitle =>
        _localizationService.GetResourceAsync("Plugins.Shipping.Packeta.Menu.Shipments.Title").Result
        ?? "Zásilkovna zásilky";

    protected override string ControllerName => "PacketaShipmentManagement";

    protected override string IconClassName => "fas fa-shipping-fast";
}
