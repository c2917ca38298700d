/*
 * Turns a numeric postal code into text padded to five digits, so 1100 becomes "01100".
 */
namespace Fendalia.Plugin.Misc.Ares.Services.Helpers;

internal static class ZipCodeHelper
{
    internal static string? FormatZip(int? psc)
    {
        if (psc is null) return null;
        var s = psc.Value.ToString();
        return s.Length < 5 ? s.PadLeft(5, '0') : s;
    }

}
