/*
 * Supplies the admin menu entry for price lists. The base consumer reads the system name,
 * localized title, icon and child items from these overrides. Both child items point at the
 * PriceList controller: one opens the price-list index and one opens the price-level index.
 */
using Fendalia.Plugin.Widgets.DataSynchronization.Shared.Infrastructure;
using Fendalia.Nop.MenuTemplate.Templates;
using Nop.Services.Events;
using Nop.Services.Localization;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationPriceLists.Core.Events;

public class MenuItemEventConsumer : BaseFendaliaMenuConsumer
{
    private readonly ILocalizationService _localizationService;

    public MenuItemEventConsumer(ILocalizationService localizationService)
    {
        _localizationService = localizationService;
    }

    protected override string PluginSystemName => DataSynchronizationDefaults.PluginSystemName;

    /// <summary>
    /// The localized resource is fetched synchronously with .Result each time the property is read,
    /// because the override is a plain string property.
    /// </summary>
    protected override string PluginTitle => _localizationService
        .GetResourceAsync("Plugins.Widgets.DataSynchronization.PriceList.Menu.Title").Result;

    protected override string IconClassName => "fas fa-tags";

    /// <summary>
    /// The items are yielded lazily, so each title is looked up only when the sequence is
    /// enumerated.
    /// </summary>
    protected override IEnumerable<ChildMenuItemDefinition> GetChildMenuItems()
    {
        yield return new()
        {
            SystemName = "PriceLists.Index",
            Title = _localizationService.GetResourceAsync("Plugins.Widgets.DataSynchronization.PriceList.Menu.PriceLists").Result,
            Controller = "PriceList",
            Action = "PriceListIndex"
        };

        yield return new()
        {
            SystemName = "PriceLevels.PriceLevelIndex",
            Title = _localizationService.GetResourceAsync("Plugins.Widgets.DataSynchronization.PriceList.Menu.PriceLevels").Result,
            Controller = "PriceList",
            Action = "PriceLevelIndex"
        };
    }
}
