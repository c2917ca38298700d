/*
 * Fetches a Czech payment QR code as PNG bytes for an invoice. It first parses the supplier bank
 * account into account number and bank code. It then builds a request URL to an external QR image
 * generator, including the amount, currency, optional variable symbol and a message with the
 * document number. Every failure yields an empty array instead of an exception, so callers can
 * treat a zero-length result as "no QR code".
 */
using System;
using System.Globalization;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Fendalia.Plugin.Widget.Invoice.Domain;

namespace Fendalia.Plugin.Widget.Invoice.Helpers;

/// <summary>
/// Helper for fetching Czech QR payment code images from the Paylibo API.
/// </summary>
public static class CzechQrHelper
{
    public static async Task<byte[]> TryFetchCzechQrAsync(InvoiceEntity m, CancellationToken ct)
    {
        // Validate that we have bank account information
        if (!TryParseCzechAccount(m.SupplierBankAccount, out var accountNumber, out var bankCode))
        {
            // Without a parsable "account/bank-code" value no request is made at all.
            return Array.Empty<byte>();
        }

        // Prepare values
        var amount = Math.Max(0, m.TotalIncludingVat);
        var currencyCode = string.IsNullOrWhiteSpace(m.CurrencyCode) ? "CZK" : m.CurrencyCode;
        var variableSymbol = m.VariableSymbol;
        // The message uses the same document number as the invoice itself, e.g. "Faktura FV17" for
        // series "FV" and number 17.
        var message = $"Faktura {InvoiceFormattingHelper.BuildDocumentNumber(m)}";

        // Build URL for Paylibo API (generates SPD QR codes)
        var paymentUrl = $"https://api.paylibo.com/paylibo/generator/czech/image" +
            $"?accountNumber={Uri.EscapeDataString(accountNumber)}" +
            $"&bankCode={Uri.EscapeDataString(bankCode)}" +
            $"&amount={amount.ToString("0.##", CultureInfo.InvariantCulture)}" +
            $"&currency={Uri.EscapeDataString(currencyCode)}" +
            $"{(string.IsNullOrWhiteSpace(variableSymbol) ? "" : "&vs=" + Uri.EscapeDataString(variableSymbol))}" +
            $"&message={Uri.EscapeDataString(message)}" +
            $"&size=200";

        try
        {
            // The 6-second timeout limits how long PDF generation can wait for the external
            // service.
            using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(6) };
            var pngData = await http.GetByteArrayAsync(paymentUrl, ct);
            return pngData ?? Array.Empty<byte>();
        }
        catch
        {
            // This catch also covers timeouts, HTTP error codes and cancellation through ct, all
            // turned into an empty result.
            return Array.Empty<byte>();
        }
    }

    private static bool TryParseCzechAccount(string input, out string accountNumber, out string bankCode)
    {
        accountNumber = string.Empty;
        bankCode = string.Empty;

        if (string.IsNullOrWhiteSpace(input))
            return false;

        // Spaces are removed before splitting on '/', so "123456 / 0100" gives account "123456"
        // and bank code "0100". Input with no slash, or with more than one, fails the length
        // check.
        var cleaned = input.Replace(" ", "").Split('/', StringSplitOptions.None);
        if (cleaned.Length != 2)
            return false;

        accountNumber = cleaned[0];
        bankCode = cleaned[1];
        return !string.IsNullOrWhiteSpace(accountNumber) && !string.IsNullOrWhiteSpace(bankCode);
    }
}
