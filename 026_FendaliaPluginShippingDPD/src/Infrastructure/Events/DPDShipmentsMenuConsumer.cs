/*
 * Supplies the DPD values for the shared shipments menu item: plugin system name, localized title,
 * management controller and icon.
 */
using Nop.Services.Localization;
using Fendalia.Nop.Shipping.Infrastructure.Events;

namespace Fendalia.Plugin.Shipping.DPD.Infrastructure.Events;

/// <summary>
/// Represents DPD shipments menu consumer
/// </summary>
public class DPDShipmentsMenuConsumer : BaseShippingShipmentsMenuConsumer
{
    private readonly ILocalizationService _localizationService;

    public DPDShipmentsMenuConsumer(ILocalizationService localizationService)
    {
        _localizationService = localizationService;
    }

    protected override string PluginSystemName => DPDDefaults.PluginSystemName;
    /// <summary>
    /// Each read blocks on the async lookup; a null result falls back to the Czech default title.
    /// </summary>
    protected override string MenuTitle => 
        _localizationService.GetResourceAsync("Plugins.Shipping.DPD.Menu.Shipments.Title").Result ?? "DPD zásilky";
    protected override string ControllerName => "DPDShipmentManagement";
    protected override string IconClassName => "fas fa-shipping-fast";
}
