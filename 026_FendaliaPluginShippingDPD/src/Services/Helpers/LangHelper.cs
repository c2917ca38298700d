/*
 * Maps UI cultures and stored language codes to the pickup-point codes cz, sk and en, with cz as
 * the fallback for anything unrecognised, including null.
 */
namespace Fendalia.Plugin.Shipping.DPD.Services.Helpers
{
    public static class LangHelper
    {
        public static string MapDpdPickupLang(string culture)
        {
            var normalized = (culture ?? string.Empty).Trim().ToLowerInvariant();

            // Matches by prefix, so "cs-CZ" gives cz and "en-GB" gives en.
            if (normalized.StartsWith("cs"))
                return "cz";

            if (normalized.StartsWith("sk"))
                return "sk";

            if (normalized.StartsWith("en"))
                return "en";

            return "cz";
        }

        public static string NormalizeDpdPickupLang(string lang)
        {
            var normalized = (lang ?? string.Empty).Trim().ToLowerInvariant();
            // Unlike MapDpdPickupLang, this needs an exact code, so "eng" gives en but "en-US"
            // falls back to cz.
            return normalized switch
            {
                "cs" => "cz",
                "cz" => "cz",
                "sk" => "sk",
                "en" => "en",
                "eng" => "en",
                _ => "cz"
            };
        }
    }
}
