using Fendalia.Nop.Utils;
using System.Reflection;

namespace Fendalia.Plugin.Misc.XMLFeedsGeneral.Infrastructure;

/// <summary>
/// Represents constants for the plugin
/// </summary>
public static class XMLFeedsDefaults
{
    // System name for plugin
    public static string PluginSystemName => Assembly.GetExecutingAssembly().GetName().Name;

    // Plugin path
    public static string PluginPath => $"/Plugins/{PluginSystemName}/";

    // Views paths
    public static string ViewsPath => $"{PluginPath}Presentation/Views/";
    /// <summary>
    /// Views are addressed by full path because they live inside the plugin folder, not the default
    /// view locations.
    /// </summary>
    public static string ConfigureView => $"{ViewsPath}Configure.cshtml";
    public static string CreateView => $"{ViewsPath}Create.cshtml";
    public static string EditView => $"{ViewsPath}Edit.cshtml";

    // URL prefix
    public static string FeedUrlPrefix => "feed";

    // Localization prefix
    public static string LocalizationPrefix => "Plugins.Misc.XMLFeedsGeneral";

    // Product feed instance table name
    public static string PluginTemplateProductCustomName => $"{FendaliaNopDefaults.FendaliaDataObjectPrefix}_XMLFeed";
}
