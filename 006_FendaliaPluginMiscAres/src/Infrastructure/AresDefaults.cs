/*
 * Shared names and paths for the plugin's admin view and its storefront CSS and script URLs, plus
 * the register endpoint.
 */
using System.Reflection;

namespace Fendalia.Plugin.Misc.Ares.Infrastructure;

public class AresDefaults
{
    public static string PluginSystemName => Assembly.GetExecutingAssembly().GetName().Name!;
    public static string AresAdminMenuItemSystemName => "Ares";
    public static string PluginPath = $"/Plugins/{PluginSystemName}";
    /// <summary>
    /// GetByIcoAsync appends the cleaned ICO as the last path segment.
    /// </summary>
    public static string AresBaseUrl = "https://ares.gov.cz/ekonomicke-subjekty-v-be/rest/ekonomicke-subjekty";


}
