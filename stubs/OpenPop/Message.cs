// Stand-in for OpenPop.NET's MIME message: the headers, and the plain-text body that part 013's
// extractor reads, taken from a MimeKit message.
using MimeKit;

namespace OpenPop.Mime;

public class Message
{
    private readonly MimeMessage _message;

    public Message(MimeMessage message)
    {
        _message = message;
        Headers = new MessageHeader(message);
    }

    public MessageHeader Headers { get; }

    /// <summary>
    /// The first text/plain part of the message, or null when it has none.
    /// </summary>
    public MessagePart? FindFirstPlainTextVersion()
    {
        var part = _message.BodyParts.OfType<TextPart>().FirstOrDefault(p => p.IsPlain);
        return part == null ? null : new MessagePart(part);
    }
}

public class MessageHeader
{
    public MessageHeader(MimeMessage message)
    {
        MessageId = message.MessageId;
        Subject = message.Subject ?? string.Empty;
        DateSent = message.Date.UtcDateTime;
    }

    /// <summary>
    /// The Message-ID without its angle brackets.
    /// </summary>
    public string? MessageId { get; }

    public string Subject { get; }

    /// <summary>
    /// The Date header, in UTC.
    /// </summary>
    public DateTime DateSent { get; }
}

public class MessagePart
{
    private readonly TextPart _part;

    public MessagePart(TextPart part) => _part = part;

    /// <summary>
    /// The body decoded from its transfer encoding and charset.
    /// </summary>
    public string GetBodyAsText() => _part.Text;
}
