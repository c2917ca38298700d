/*
 * Pulls the order number, paid amount and send time out of a bank payment email so later steps can
 * pair it with an order. TryExtractEmail reads only the first plain-text part of the message, then
 * runs three private extractors: two regular expressions over the body and a read of the Date
 * header. It returns true with a filled ParsedEmail only when all three yield a value. On any miss
 * or exception it logs a warning or error and returns false with parsedEmail left null.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Fendalia.Plugin.Misc.PairingPaymentsCeskaSporitelna.Core.Domain;
using Nop.Services.Logging;
using OpenPop.Mime;

namespace Fendalia.Plugin.Misc.PairingPaymentsCeskaSporitelna.Services.Implementations;

/// <summary>
/// Service for extracting structured data from payment emails.
/// </summary>
public class EmailExtractorService
{
    private readonly ILogger _logger;

    /// <summary>
    /// Initializes a new instance of the <see cref="EmailExtractorService"/> class.
    /// </summary>
    public EmailExtractorService(ILogger logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// Attempts to extract structured data from an email message.
    /// </summary>
    /// <returns>True if all required data was successfully extracted.</returns>
    public bool TryExtractEmail(Message message, out ParsedEmail parsedEmail)
    {
        parsedEmail = null;

        try
        {
            var plainText = message.FindFirstPlainTextVersion();
            // Messages with only an HTML part give no plain-text version, so body is null here and
            // the email is rejected below.
            var body = plainText?.GetBodyAsText();

            if (string.IsNullOrWhiteSpace(body))
            {
                _logger.Warning(
                    $"PaymentEmailConfirmationPlugin: Email body is empty for Message ID: {message.Headers.MessageId}");
                return false;
            }

            // All three extractors run even if an earlier one fails, so the warning below can list
            // every missing part at once; for example, a body without the amount line logs
            // "Missing: Amount ".
            var orderNumber = ExtractVariableSymbol(body);
            var amount = ExtractAmount(body);
            var paymentDateTime = ExtractDateFromHeader(message);

            if (orderNumber == null || amount == null || paymentDateTime == null)
            {
                var missingParts = $"{(orderNumber == null ? "OrderNumber " : "")}" +
                                   $"{(amount == null ? "Amount " : "")}" +
                                   $"{(paymentDateTime == null ? "PaymentDateTime" : "")}";

                _logger.Warning(
                    $"PaymentEmailConfirmationPlugin: Missing data in email (Message ID: {message.Headers.MessageId}). " +
                    $"Missing: {missingParts}");
                return false;
            }

            parsedEmail = new ParsedEmail
            {
                MessageId = message.Headers.MessageId,
                OrderNumber = orderNumber,
                Amount = amount,
                PaymentDateTime = paymentDateTime
            };
            return true;
        }
        catch (Exception ex)
        {
            _logger.Error(
                $"PaymentEmailConfirmationPlugin: Unexpected error during email extraction for Message ID: {message.Headers.MessageId}",
                ex);
            return false;
        }
    }

    /// <summary>
    /// Extracts the variable symbol (order number) from the email body.
    /// </summary>
    private string ExtractVariableSymbol(string body)
    {
        if (string.IsNullOrWhiteSpace(body))
        {
            _logger.Warning("PaymentEmailConfirmationPlugin: Email body is empty or null.");
            return null;
        }

        // Takes the first run of digits after the variable-symbol label, kept as a string so
        // leading zeros survive; if no occurrence of the label is followed by digits, the result
        // is null.
        var match = Regex.Match(body, @"Variabilní symbol:\s*(\d+)");
        if (match.Success)
        {
            return match.Groups[1].Value;
        }

        _logger.Warning("PaymentEmailConfirmationPlugin: Variable symbol not found in email body.");
        return null;
    }

    /// <summary>
    /// Extracts the payment amount from the email body.
    /// </summary>
    private decimal? ExtractAmount(string body)
    {
        try
        {
            // The amount group accepts only digits, whitespace and commas, directly followed by
            // the currency word Kč, so amounts in another currency or written with a decimal dot
            // do not match.
            var match = Regex.Match(body, @"Částka v měně transakce:\s*([\d\s,]+)\s*Kč");

            if (match.Success)
            {
                // Worked example: a captured "1 234,50 " loses its spaces to become "1234,50", the
                // decimal comma becomes a dot, and invariant-culture parsing gives 1234.50.
                var rawAmount = Regex.Replace(match.Groups[1].Value, @"\s+", ""); // remove spaces
                var amountString = rawAmount.Replace(",", ".").Trim(); // replace comma with dot and trim
                if (decimal.TryParse(amountString, NumberStyles.Any, CultureInfo.InvariantCulture, out var amount))
                {
                    return amount;
                }

                _logger.Error($"PaymentEmailConfirmationPlugin: Failed to parse amountString: '{amountString}'");
            }
            else
            {
                _logger.Error("PaymentEmailConfirmationPlugin: No matching amount found in the body.");
            }
        }
        catch (Exception ex)
        {
            _logger.Error("PaymentEmailConfirmationPlugin: Error extracting amount.", ex);
        }

        return null;
    }

    /// <summary>
    /// Extracts the date from the email header.
    /// </summary>
    private string ExtractDateFromHeader(Message message)
    {
        try
        {
            var emailDate = message.Headers.DateSent;
            // The send time is returned as a text string rather than a DateTime; the processor
            // parses it back with DateTime.TryParse before storing it.
            return emailDate.ToString("yyyy-MM-ddTHH:mm:ss");
        }
        catch (Exception ex)
        {
            _logger.Error("PaymentEmailConfirmationPlugin: Error extracting date from email header.", ex);
        }

        return null;
    }
}
