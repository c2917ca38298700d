// Stand-in for the shop host's plugin contracts and plugin service. The host fills PluginsInfo
// with a descriptor for each plugin class it finds (from the part's plugin.json).
using System.Text.Json.Serialization;
using Microsoft.Extensions.DependencyInjection;

namespace Nop.Services.Plugins;

public interface IPlugin
{
    string GetConfigurationPageUrl();
    PluginDescriptor PluginDescriptor { get; set; }
    Task InstallAsync();
    Task UninstallAsync();
    Task UpdateAsync(string currentVersion, string targetVersion);
}

public abstract partial class BasePlugin : IPlugin
{
    public virtual string GetConfigurationPageUrl() => null!;

    public virtual PluginDescriptor PluginDescriptor { get; set; }

    public virtual Task InstallAsync() => Task.CompletedTask;

    public virtual Task UninstallAsync() => Task.CompletedTask;

    public virtual Task UpdateAsync(string currentVersion, string targetVersion) => Task.CompletedTask;
}

public partial class PluginDescriptor
{
    public string Group { get; set; }
    public string FriendlyName { get; set; }
    public string SystemName { get; set; }
    public string Version { get; set; }
    public string Author { get; set; }
    public string Description { get; set; }
    public int DisplayOrder { get; set; }

    [JsonIgnore]
    public Type PluginType { get; set; }

    [JsonIgnore]
    public bool Installed { get; set; }

    /// <summary>
    /// Creates the plugin with its dependencies from the given scope.
    /// </summary>
    public virtual TPlugin Instance<TPlugin>(IServiceProvider serviceProvider) where TPlugin : IPlugin
    {
        var instance = (TPlugin)ActivatorUtilities.GetServiceOrCreateInstance(serviceProvider, PluginType);
        instance.PluginDescriptor = this;
        return instance;
    }
}

/// <summary>
/// Every plugin descriptor of the running shop.
/// </summary>
public partial class PluginsInfo
{
    public List<PluginDescriptor> PluginDescriptors { get; } = new();
}

public enum LoadPluginsMode
{
    All = 0,
    InstalledOnly = 10,
    NotInstalledOnly = 20
}

public interface IPluginService
{
    Task<IList<PluginDescriptor>> GetPluginDescriptorsAsync<TPlugin>(LoadPluginsMode loadMode = LoadPluginsMode.InstalledOnly) where TPlugin : class, IPlugin;
    Task<IList<TPlugin>> GetPluginsAsync<TPlugin>(LoadPluginsMode loadMode = LoadPluginsMode.InstalledOnly) where TPlugin : class, IPlugin;
    Task InstallPluginAsync(PluginDescriptor pluginDescriptor);
    Task UninstallPluginAsync(PluginDescriptor pluginDescriptor);
}

public partial class PluginService : IPluginService
{
    private readonly PluginsInfo _pluginsInfo;
    private readonly IServiceProvider _serviceProvider;

    public PluginService(PluginsInfo pluginsInfo, IServiceProvider serviceProvider)
    {
        _pluginsInfo = pluginsInfo;
        _serviceProvider = serviceProvider;
    }

    /// <summary>
    /// Filters only by plugin type and load mode; nopCommerce's plugin service also narrows the
    /// list by customer, store and group.
    /// </summary>
    public virtual Task<IList<PluginDescriptor>> GetPluginDescriptorsAsync<TPlugin>(LoadPluginsMode loadMode = LoadPluginsMode.InstalledOnly) where TPlugin : class, IPlugin
    {
        IList<PluginDescriptor> descriptors = _pluginsInfo.PluginDescriptors
            .Where(d => typeof(TPlugin).IsAssignableFrom(d.PluginType))
            .Where(d => loadMode == LoadPluginsMode.All || d.Installed == (loadMode == LoadPluginsMode.InstalledOnly))
            .OrderBy(d => d.Group).ThenBy(d => d.DisplayOrder).ThenBy(d => d.FriendlyName)
            .ToList();
        return Task.FromResult(descriptors);
    }

    public virtual async Task<IList<TPlugin>> GetPluginsAsync<TPlugin>(LoadPluginsMode loadMode = LoadPluginsMode.InstalledOnly) where TPlugin : class, IPlugin
    {
        return (await GetPluginDescriptorsAsync<TPlugin>(loadMode)).Select(d => d.Instance<TPlugin>(_serviceProvider)).ToList();
    }

    /// <summary>
    /// Runs the plugin's InstallAsync at once and sets Installed only in memory, so the flag is not
    /// kept across restarts; nopCommerce instead queues the plugin, installs it when the
    /// application restarts and records it in its plugins file.
    /// </summary>
    public virtual async Task InstallPluginAsync(PluginDescriptor pluginDescriptor)
    {
        if (pluginDescriptor.Installed)
            return;
        await pluginDescriptor.Instance<IPlugin>(_serviceProvider).InstallAsync();
        pluginDescriptor.Installed = true;
    }

    public virtual async Task UninstallPluginAsync(PluginDescriptor pluginDescriptor)
    {
        if (!pluginDescriptor.Installed)
            return;
        await pluginDescriptor.Instance<IPlugin>(_serviceProvider).UninstallAsync();
        pluginDescriptor.Installed = false;
    }
}
