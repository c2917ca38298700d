/*
 * Holds fixed plugin names and the plugin folder path; the controller builds its view path from
 * PluginPath, and PluginSystemName reads the running assembly's name on each access.
 */
namespace Fendalia.Plugin.Payments.QRPayment.Infrastructure;

public class QRPaymentDefaults
{
    public static string PluginSystemName => System.Reflection.Assembly.GetExecutingAssembly().GetName().Name;

    public static string PluginPath => "/Plugins/Fendalia.Plugin.Payments.QRPayment/";

    public static string SystemName => "Fendalia.Plugin.Payments.QRPayment";
}
