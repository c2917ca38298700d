using Fendalia.Plugin.Misc.PairingPaymentsCeskaSporitelna.Core.Domain;
using Nop.Core;

namespace Fendalia.Plugin.Misc.PairingPaymentsCeskaSporitelna.Core.Domain;

/// <summary>
/// Represents an email that has been processed for payment notifications
/// </summary>
public class ProcessedEmail : BaseEntity
{
    /// <summary>
    /// Gets or sets the UID of the email message
    /// </summary>
    public string Uid { get; set; }

    /// <summary>
    /// Gets or sets the Message-ID of the email
    /// </summary>
    public string MessageId { get; set; }

    /// <summary>
    /// Gets or sets the order number extracted from the email
    /// </summary>
    public string OrderNumber { get; set; }

    /// <summary>
    /// Gets or sets the payment amount extracted from the email
    /// </summary>
    public decimal? Amount { get; set; }

    /// <summary>
    /// Gets or sets the payment date/time extracted from the email
    /// </summary>
    public DateTime PaymentDateTime { get; set; }

    /// <summary>
    /// Stores an EmailProcessingStatus as text; use the conversion helpers below rather than
    /// writing strings directly.
    /// </summary>
    public string? Status { get; set; }

    /// <summary>
    /// Gets or sets the date/time when the email was processed
    /// </summary>
    public DateTime ProcessedAt { get; set; }
}

public static class EmailProcessingStatusExtensions
{
    /// <summary>
    /// Converts the EmailProcessingStatus to its database string representation
    /// </summary>
    /// <param name="status">The status to convert</param>
    /// <returns>The string representation of the status</returns>
    public static string ToStatusString(this EmailProcessingStatus status)
    {
        // Writes the enum member name, so renaming a member breaks reading of rows already stored.
        return status.ToString();
    }

    /// <summary>
    /// Converts a string status from the database to EmailProcessingStatus
    /// </summary>
    /// <param name="status">The string status from the database</param>
    /// <returns>The corresponding EmailProcessingStatus enum value</returns>
    public static EmailProcessingStatus FromStatusString(string status)
    {
        // Parsing is case-sensitive and also accepts numeric strings, even ones matching no
        // defined member.
        if (Enum.TryParse<EmailProcessingStatus>(status, out var result))
            return result;
        
        // Null, empty or unrecognised text reads back as Failed rather than throwing, so a bad
        // stored value appears as a failed message.
        return EmailProcessingStatus.Failed;
    }
}

/// <summary>
/// Represents the current processing status of an email
/// </summary>
public enum EmailProcessingStatus
{
    /// <summary>
    /// Email has been successfully processed and verified
    /// </summary>
    Processed,

    /// <summary>
    /// Email has been read by the system but not yet analyzed
    /// </summary>
    Unprocessed,

    /// <summary>
    /// Processing failed due to an error
    /// </summary>
    Failed
}
