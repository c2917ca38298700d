// Stand-in for the shop host's e-mail entities: message templates, e-mail accounts and the queue.
namespace Nop.Core.Domain.Messages;

public partial class MessageTemplate : BaseEntity
{
    public string Name { get; set; }
    public string Subject { get; set; }
    public string Body { get; set; }
    public bool IsActive { get; set; }
    public int EmailAccountId { get; set; }
}

public partial class EmailAccount : BaseEntity
{
    public string Email { get; set; }
    public string DisplayName { get; set; }
}

public partial class QueuedEmail : BaseEntity
{
    public string From { get; set; }
    public string FromName { get; set; }
    public string To { get; set; }
    public string ToName { get; set; }
    public string ReplyTo { get; set; }
    public string ReplyToName { get; set; }
    public string Subject { get; set; }
    public string Body { get; set; }
    public string AttachmentFilePath { get; set; }
    public string AttachmentFileName { get; set; }
    public int EmailAccountId { get; set; }
    public int SentTries { get; set; }
    public DateTime CreatedOnUtc { get; set; }
    public DateTime? SentOnUtc { get; set; }
}

public partial class MessageTemplatesSettings : Nop.Core.Configuration.ISettings
{
}
