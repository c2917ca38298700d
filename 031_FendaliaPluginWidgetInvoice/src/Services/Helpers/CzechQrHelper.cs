/*
 * Builds a Czech payment QR image for an invoice and returns it as bytes. It first splits the
 * supplier bank account into an account number and a bank code. It then builds a query from the
 * invoice total, the currency, the variable symbol and a message carrying the document number, and
 * downloads the image over HTTP. An unparsable account, a network error, a timeout or a
 * cancellation all give an empty byte array instead of an exception, so callers only need to check
 * the length.
 */
using Fendalia.Plugin.Widget.Invoice.Core.Domain;
using Nop.Core.Infrastructure;

namespace Fendalia.Plugin.Widget.Invoice.Services.Helpers;

/// <summary>
/// Generátor českého QR kódu pro platbu (SPD 1.0). Formát specifikace:
/// https://qr-platba.cz/specifikace-qr-platby/
/// </summary>
public static class CzechQrHelper
{
    /// <summary>
    /// Zkratka pro async API doménové vrstvy. Pokud selže síťové volání nebo
    /// formát čísla účtu, vrací <see cref="Array.Empty{Byte}"/>.
    /// </summary>
    public static async Task<byte[]> TryFetchCzechQrAsync(InvoiceEntity m, CancellationToken ct)
    {
        // The account must have the form "number/bankCode"; if it does not, no request is sent.
        if (!TryParseCzechAccount(m.SupplierBankAccount, out var accountNumber, out var bankCode))
            return Array.Empty<byte>();

        // Negative totals are clamped to 0, and the invariant culture keeps a dot separator:
        // 1234.5 becomes "1234.5", 100.00 becomes "100" and 12.345 becomes "12.35".
        var amount      = Math.Max(0m, m.TotalIncludingVat).ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);
        var currency    = string.IsNullOrWhiteSpace(m.CurrencyCode) ? "CZK" : m.CurrencyCode;
        var vs          = m.VariableSymbol;
        var message     = $"Faktura {InvoiceFormattingHelper.BuildDocumentNumber(m)}";

        var url = $"https://api.paylibo.com/paylibo/generator/czech/image" +
                  $"?accountNumber={Uri.EscapeDataString(accountNumber)}" +
                  $"&bankCode={Uri.EscapeDataString(bankCode)}" +
                  $"&amount={amount}" +
                  $"&currency={Uri.EscapeDataString(currency)}" +
                  $"{(string.IsNullOrWhiteSpace(vs) ? "" : $"&vs={Uri.EscapeDataString(vs)}")}" +
                  $"&message={Uri.EscapeDataString(message)}" +
                  $"&size=200";

        try
        {
            // The factory comes from the nopCommerce engine's service locator, and the 6-second
            // timeout caps how long a caller waits before getting an empty result.
            using var http = EngineContext.Current.Resolve<IHttpClientFactory>().CreateClient();
            http.Timeout = TimeSpan.FromSeconds(6);
            return await http.GetByteArrayAsync(url, ct) ?? Array.Empty<byte>();
        }
        catch
        {
            return Array.Empty<byte>();
        }
    }

    private static bool TryParseCzechAccount(string? input, out string accountNumber, out string bankCode)
    {
        accountNumber = string.Empty;
        bankCode = string.Empty;
        if (string.IsNullOrWhiteSpace(input))
            return false;
        // Spaces are removed before splitting, so "123 456/0800" gives "123456" and "0800". Input
        // with no slash or with two slashes fails the parts check.
        var parts = input.Replace(" ", "").Split('/');
        if (parts.Length != 2)
            return false;
        accountNumber = parts[0];
        bankCode = parts[1];
        return !string.IsNullOrWhiteSpace(accountNumber) && !string.IsNullOrWhiteSpace(bankCode);
    }
}
