/*
 * ICO normalization and format checks used before the register is called.
 */
namespace Fendalia.Plugin.Misc.Ares.Services.Helpers;
internal static class IcoFormatHelper
{
  
    /// <summary>
    /// For example, "cz 1234-5678" becomes "CZ12345678", loses its prefix and returns "12345678"; a
    /// ten-digit VAT number returns null.
    /// </summary>
    internal static string? TryDeriveIcoFromVat(string? vat)
    {
        if (string.IsNullOrWhiteSpace(vat)) return null;
        var clean = vat.Trim().Replace(" ", "").Replace("-", "").ToUpperInvariant();
        if (clean.StartsWith("CZ")) clean = clean[2..];
        return clean.All(char.IsDigit) && clean.Length == 8 ? clean : null;
    }
    internal static string CleanIco(string ico) => ico.Trim().Replace(" ", "").Replace("/", "");
    internal static bool IsValidCzechIco(string s) => s.Length == 8 && s.All(char.IsDigit);
}
