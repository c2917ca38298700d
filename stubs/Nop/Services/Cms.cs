// Stand-in for the shop host's widget plugins: a widget shows in the zones it names once it is
// installed and listed in WidgetSettings.ActiveWidgetSystemNames.
using Nop.Core.Domain.Cms;
using Nop.Services.Configuration;
using Nop.Services.Plugins;

namespace Nop.Services.Cms;

public interface IWidgetPlugin : IPlugin
{
    bool HideInWidgetList { get; }
    Task<IList<string>> GetWidgetZonesAsync();
    Type GetWidgetViewComponent(string widgetZone);
}

public interface IWidgetPluginManager
{
    Task<IList<IWidgetPlugin>> LoadActivePluginsAsync(int storeId = 0, string? widgetZone = null);
}

public partial class WidgetPluginManager : IWidgetPluginManager
{
    private readonly IPluginService _pluginService;
    private readonly ISettingService _settingService;

    public WidgetPluginManager(IPluginService pluginService, ISettingService settingService)
    {
        _pluginService = pluginService;
        _settingService = settingService;
    }

    public virtual async Task<IList<IWidgetPlugin>> LoadActivePluginsAsync(int storeId = 0, string? widgetZone = null)
    {
        var widgetSettings = await _settingService.LoadSettingAsync<WidgetSettings>(storeId);
        var active = new List<IWidgetPlugin>();
        // Unlike the host, plugins are not filtered by store or customer here; storeId only picks
        // which WidgetSettings are read.
        foreach (var plugin in await _pluginService.GetPluginsAsync<IWidgetPlugin>())
        {
            if (!widgetSettings.ActiveWidgetSystemNames.Contains(plugin.PluginDescriptor.SystemName, StringComparer.InvariantCultureIgnoreCase))
                continue;
            if (widgetZone == null || (await plugin.GetWidgetZonesAsync()).Contains(widgetZone, StringComparer.InvariantCultureIgnoreCase))
                active.Add(plugin);
        }
        return active;
    }
}
