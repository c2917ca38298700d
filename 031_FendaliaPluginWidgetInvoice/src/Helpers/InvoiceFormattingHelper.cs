/*
 * Formats invoice values for display: the document number (a custom one when set, otherwise series
 * followed by number), money amounts with ordinary spaces as group separators, local dates, and
 * text with a fallback.
 */
using System.Globalization;
using Fendalia.Plugin.Widget.Invoice.Domain;

namespace Fendalia.Plugin.Widget.Invoice.Helpers
{
    public static class InvoiceFormattingHelper
    {
        public static string BuildDocumentNumber(InvoiceEntity x)
        {
            // A non-blank CustomDocumentNumber wins. Otherwise, for example, series "FV" and
            // number 17 give "FV17", and a null series gives just "17".
            return string.IsNullOrWhiteSpace(x.CustomDocumentNumber)
                ? $"{x.DocumentSeries}{x.DocumentNumber:D0}"
                : x.CustomDocumentNumber!;
        }

        public static string FormatMoney(decimal value, string currencyCode, CultureInfo culture)
        {
            // Some cultures group digits with non-breaking or narrow spaces, and these are
            // replaced with plain spaces. In such a culture with a decimal comma, 1234.5 becomes
            // "1 234,50 CZK".
            return value.ToString("N2", culture).Replace('\u00A0',' ').Replace('\u202F',' ') + " " + currencyCode;
        }

        public static string FormatDate(DateTime? dt, string format = "dd.MM.yyyy")
        {
            if (!dt.HasValue)
                return string.Empty;

            // ToLocalTime converts using the server's time zone, and a DateTime whose Kind is
            // unspecified is treated as UTC.
            var local = dt.Value.ToLocalTime();
            return local.ToString(format);
        }

        public static string DisplayOr(string? primary, string fallback)
        {
            return string.IsNullOrWhiteSpace(primary) ? fallback : primary!;
        }
    }
}
