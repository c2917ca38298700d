namespace Fendalia.Plugin.Widget.Invoice.Services.Helpers;
#region Using Directives

using Fendalia.Plugin.Widget.Invoice.Core.Domain;

using System;
using System.Globalization;

#endregion
/// <summary>
/// Provides helper methods for formatting invoice document numbers, amounts, dates, and text values.
/// </summary>
public static class InvoiceFormattingHelper
{
    /// <summary>
    /// Builds the final document number from the invoice entity.
    /// </summary>
    /// <param name="x">Invoice entity containing numbering information.</param>
    /// <returns>The formatted document number.</returns>

    public static string BuildDocumentNumber(this InvoiceEntity x) =>
        string.IsNullOrWhiteSpace(x.CustomDocumentNumber)
            ? $"{x.DocumentSeries}{x.DocumentNumber:D0}"
            : x.CustomDocumentNumber;

    /// <summary>
    /// Formats a monetary value for invoice output.
    /// </summary>
    /// <param name="value">Monetary value to format.</param>
    /// <param name="currencyCode">Currency code appended to the formatted amount.</param>
    /// <param name="culture">Culture used for number formatting.</param>
    /// <returns>The formatted money string.</returns>
    public static string FormatMoney(this decimal value, string currencyCode, CultureInfo culture) =>
        $"{value.ToString("N2", culture).Replace('\u00A0', ' ').Replace('\u202F', ' ')} {currencyCode}";

    /// <summary>
    /// Formats an optional date for invoice output.
    /// </summary>
    /// <param name="dt">Optional date value.</param>
    /// <param name="format">Date and time format string.</param>
    /// <returns>The formatted date string, or an empty string when the value is null.</returns>
    public static string FormatDate(DateTime? dt, string format = "dd.MM.yyyy") =>
        dt.HasValue ? dt.Value.ToLocalTime().ToString(format) : string.Empty;

    /// <summary>
    /// Returns the first non-empty text value from a pair of candidates.
    /// </summary>
    /// <param name="primary">Preferred text value.</param>
    /// <param name="fallback">Fallback text value.</param>
    /// <returns>The preferred text value when available; otherwise the fallback value.</returns>
    public static string DisplayOr(this string primary, string fallback) =>
        !string.IsNullOrWhiteSpace(primary) ? primary : fallback;

}
