/*
 * Cuts a string to maxLength characters and appends a truncation marker; null or empty input is
 * returned unchanged.
 */
namespace Fendalia.Plugin.Shipping.Packeta.Services.Helpers;

public static class StringHelper {
    public static string Truncate(string value, int maxLength) {
        if (string.IsNullOrEmpty(value))
            return value;
        return value.Length <= maxLength ? value : value.Substring(0, maxLength) + "...(truncated)";
    }

}
