// Replaces the payment-QR image service that the invoice PDF calls by a fixed address
// (api.paylibo.com, GET /paylibo/generator/czech/image): it makes a QR PNG of a Czech bank payment
// in the SPD format (the account as an IBAN, amount, currency, variable symbol and message) from
// the query it is given. The shop's outgoing-address map sends the call here, under /payment-qr.
using System.Globalization;
using System.Numerics;
using System.Text.RegularExpressions;
using QRCoder;

namespace Outside;

public class PaymentQr : IOutsideServer
{
    public void Map(WebApplication app) =>
        app.MapGet("/payment-qr/paylibo/generator/czech/image",
            (string accountNumber, string bankCode, decimal? amount, string? currency, string? vs, string? message, int? size) =>
            {
                var account = Regex.Match(accountNumber, @"^(?:(\d{1,6})-)?(\d{2,10})$");
                if (!account.Success || !Regex.IsMatch(bankCode, @"^\d{4}$"))
                    return Results.BadRequest("accountNumber must be [prefix-]number and bankCode four digits");

                var fields = new List<string> { "SPD", "1.0", "ACC:" + Iban(bankCode, account.Groups[1].Value, account.Groups[2].Value) };
                if (amount != null)
                    fields.Add("AM:" + amount.Value.ToString("0.00", CultureInfo.InvariantCulture));
                fields.Add("CC:" + (string.IsNullOrWhiteSpace(currency) ? "CZK" : currency.ToUpperInvariant()));
                if (!string.IsNullOrWhiteSpace(vs))
                    fields.Add("X-VS:" + vs);
                if (!string.IsNullOrWhiteSpace(message))
                    fields.Add("MSG:" + message.Replace("*", "%2A"));

                using var generator = new QRCodeGenerator();
                var code = generator.CreateQrCode(string.Join('*', fields), QRCodeGenerator.ECCLevel.M);
                // The image is as wide as asked (200 px by default), in whole pixels per module.
                var pixelsPerModule = Math.Max(1, (size ?? 200) / code.ModuleMatrix.Count);
                return Results.File(new PngByteQRCode(code).GetGraphic(pixelsPerModule, [0, 0, 0], [255, 255, 255]), "image/png");
            });

    /// <summary>
    /// The Czech IBAN: bank code, prefix and number padded to 4, 6 and 10 digits, with the ISO 7064
    /// mod 97 check digits.
    /// </summary>
    private static string Iban(string bankCode, string prefix, string number)
    {
        var bban = bankCode + prefix.PadLeft(6, '0') + number.PadLeft(10, '0');
        var check = 98 - (int)(BigInteger.Parse(bban + "123500") % 97);
        return $"CZ{check:D2}{bban}";
    }
}
