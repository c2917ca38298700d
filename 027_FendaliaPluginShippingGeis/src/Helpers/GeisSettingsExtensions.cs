/*
 * True only when the API URL, client code and client password settings are all non-blank.
 */
namespace Fendalia.Plugin.Shipping.Geis.Helpers;

public static class GeisSettingsExtensions
{
    public static bool IsSoapConfigured(this GeisSettings s)
    {
       return !string.IsNullOrWhiteSpace(s.ApiUrl) &&  !string.IsNullOrWhiteSpace(s.ClientCode) &&
               !string.IsNullOrWhiteSpace(s.ClientPassword);
    }
}
