/*
 * Holds the plugin's folder path, used to build view file paths.
 */
namespace Fendalia.Plugin.Widgets.SimpleUserAccount.Infrastructure;

public class OrderHistoryDefaults
{
    public static string PluginPath => "/Plugins/Fendalia.Plugin.Widgets.SimpleUserAccount/";
}
