namespace Fendalia.Plugin.Shipping.Geis.Helpers;

public static class GeisHelper
{
    /// <summary>
    /// Prefix of the plugin's log messages.
    /// </summary>
    public const string LOG_HEADER = "Geis";
}
