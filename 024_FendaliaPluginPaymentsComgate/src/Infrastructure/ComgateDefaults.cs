/*
 * Holds fixed plugin values: the system name is read from the running assembly's name on each
 * access, and PluginPath is the base of every view path the controllers build.
 */
namespace Fendalia.Plugin.Payments.Comgate.Infrastructure;

public class ComgateDefaults
{

    public static string PluginSystemName
    {
        get { return System.Reflection.Assembly.GetExecutingAssembly().GetName().Name; }
    }

    public static string PluginPath
    {
        get { return "/Plugins/Fendalia.Plugin.Payments.Comgate/"; }
    }

    public static string ComgateServiceType => "Fendalia.Plugin.Payments.Comgate.Services.ComgateTask";
    public static string ComgateServiceName => "Comgate scheduled task";
}
