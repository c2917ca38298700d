// Stand-in for the shop host's page notifications, kept in TempData until a page shows them.
using System.Text.Json;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Nop.Core.Domain.Messages;
using Nop.Data;
using Nop.Services.Media;

namespace Nop.Services.Messages;

public enum NotifyType
{
    Success,
    Error,
    Warning
}

public class NotifyData
{
    public NotifyType Type { get; set; }
    public string Message { get; set; }
}

public interface INotificationService
{
    void SuccessNotification(string message, bool logged = true);
    void WarningNotification(string message, bool logged = true);
    void ErrorNotification(string message, bool logged = true);
}

public partial class NotificationService : INotificationService
{
    public const string TempDataKey = "nop.notifications";

    private readonly IHttpContextAccessor _httpContextAccessor;
    private readonly ITempDataDictionaryFactory _tempDataDictionaryFactory;

    public NotificationService(IHttpContextAccessor httpContextAccessor, ITempDataDictionaryFactory tempDataDictionaryFactory)
    {
        _httpContextAccessor = httpContextAccessor;
        _tempDataDictionaryFactory = tempDataDictionaryFactory;
    }

    protected virtual void PrepareTempData(NotifyType type, string message)
    {
        var context = _httpContextAccessor.HttpContext;
        if (context == null)
            return;
        var tempData = _tempDataDictionaryFactory.GetTempData(context);
        var messages = tempData.TryGetValue(TempDataKey, out var stored) && stored is string json
            ? JsonSerializer.Deserialize<List<NotifyData>>(json)!
            : new List<NotifyData>();
        messages.Add(new NotifyData { Type = type, Message = message });
        tempData[TempDataKey] = JsonSerializer.Serialize(messages);
    }

    public virtual void SuccessNotification(string message, bool logged = true) => PrepareTempData(NotifyType.Success, message);

    public virtual void WarningNotification(string message, bool logged = true) => PrepareTempData(NotifyType.Warning, message);

    public virtual void ErrorNotification(string message, bool logged = true) => PrepareTempData(NotifyType.Error, message);
}

/// <summary>
/// A value that replaces %Key% in a message template.
/// </summary>
public partial class Token
{
    public Token(string key, object value, bool neverHtmlEncoded = false)
    {
        Key = key;
        Value = value;
        NeverHtmlEncoded = neverHtmlEncoded;
    }

    public string Key { get; }
    public object Value { get; }
    public bool NeverHtmlEncoded { get; }

    public override string ToString() => $"{Key}: {Value}";
}

public interface IMessageTemplateService
{
    Task<IList<MessageTemplate>> GetMessageTemplatesByNameAsync(string messageTemplateName, int? storeId = null);
    Task InsertMessageTemplateAsync(MessageTemplate messageTemplate);
    Task UpdateMessageTemplateAsync(MessageTemplate messageTemplate);
    Task DeleteMessageTemplateAsync(MessageTemplate messageTemplate);
}

public partial class MessageTemplateService : IMessageTemplateService
{
    private readonly IRepository<MessageTemplate> _messageTemplateRepository;

    public MessageTemplateService(IRepository<MessageTemplate> messageTemplateRepository)
    {
        _messageTemplateRepository = messageTemplateRepository;
    }

    /// <summary>
    /// storeId is ignored, so templates of every store are returned. The host keeps only the
    /// templates mapped to that store when a store is given.
    /// </summary>
    public virtual Task<IList<MessageTemplate>> GetMessageTemplatesByNameAsync(string messageTemplateName, int? storeId = null) =>
        _messageTemplateRepository.GetAllAsync(query => query.Where(t => t.Name == messageTemplateName).OrderBy(t => t.Id));

    public virtual Task InsertMessageTemplateAsync(MessageTemplate messageTemplate) => _messageTemplateRepository.InsertAsync(messageTemplate);

    public virtual Task UpdateMessageTemplateAsync(MessageTemplate messageTemplate) => _messageTemplateRepository.UpdateAsync(messageTemplate);

    public virtual Task DeleteMessageTemplateAsync(MessageTemplate messageTemplate) => _messageTemplateRepository.DeleteAsync(messageTemplate);
}

public interface IEmailAccountService
{
    Task<EmailAccount> GetEmailAccountByIdAsync(int emailAccountId);
    Task<IList<EmailAccount>> GetAllEmailAccountsAsync();
}

public partial class EmailAccountService : IEmailAccountService
{
    private readonly IRepository<EmailAccount> _emailAccountRepository;

    public EmailAccountService(IRepository<EmailAccount> emailAccountRepository)
    {
        _emailAccountRepository = emailAccountRepository;
    }

    public virtual Task<EmailAccount> GetEmailAccountByIdAsync(int emailAccountId) => _emailAccountRepository.GetByIdAsync(emailAccountId);

    public virtual Task<IList<EmailAccount>> GetAllEmailAccountsAsync() => _emailAccountRepository.GetAllAsync(query => query.OrderBy(a => a.Id));
}

public interface IWorkflowMessageService
{
    Task<int> SendNotificationAsync(MessageTemplate messageTemplate, EmailAccount emailAccount, int languageId, IList<Token> tokens,
        string toEmailAddress, string toName, string? attachmentFilePath = null, string? attachmentFileName = null,
        string? replyToEmailAddress = null, string? replyToName = null, string? fromEmail = null, string? fromName = null, string? subject = null);
    Task<IList<int>> SendOrderPlacedCustomerNotificationAsync(Nop.Core.Domain.Orders.Order order, int languageId,
        string? attachmentFilePath = null, string? attachmentFileName = null);
}

/// <summary>
/// Fills a template's subject and body with the tokens and queues the e-mail; the queue is sent
/// by the host's send task.
/// </summary>
public partial class WorkflowMessageService : IWorkflowMessageService
{
    private readonly IRepository<QueuedEmail> _queuedEmailRepository;
    private readonly IMessageTemplateService _messageTemplateService;
    private readonly IEmailAccountService _emailAccountService;
    private readonly IMessageTokenProvider _messageTokenProvider;
    private readonly Nop.Services.Common.IAddressService _addressService;

    public WorkflowMessageService(IRepository<QueuedEmail> queuedEmailRepository, IMessageTemplateService messageTemplateService,
        IEmailAccountService emailAccountService, IMessageTokenProvider messageTokenProvider, Nop.Services.Common.IAddressService addressService)
    {
        _queuedEmailRepository = queuedEmailRepository;
        _messageTemplateService = messageTemplateService;
        _emailAccountService = emailAccountService;
        _messageTokenProvider = messageTokenProvider;
        _addressService = addressService;
    }

    /// <summary>
    /// Queues the active "OrderPlaced.CustomerNotification" template, filled with the order tokens,
    /// to the order's billing e-mail.
    /// </summary>
    public virtual async Task<IList<int>> SendOrderPlacedCustomerNotificationAsync(Nop.Core.Domain.Orders.Order order, int languageId,
        string? attachmentFilePath = null, string? attachmentFileName = null)
    {
        var ids = new List<int>();
        var billingAddress = await _addressService.GetAddressByIdAsync(order.BillingAddressId);
        foreach (var template in (await _messageTemplateService.GetMessageTemplatesByNameAsync("OrderPlaced.CustomerNotification", order.StoreId)).Where(t => t.IsActive))
        {
            // When the template's account is missing, this stub takes the first account by id. The
            // host first tries the default e-mail account named in its settings, and only then the
            // first account.
            var emailAccount = await _emailAccountService.GetEmailAccountByIdAsync(template.EmailAccountId)
                ?? (await _emailAccountService.GetAllEmailAccountsAsync()).First();
            var tokens = new List<Token>();
            // Only the order tokens are added here. The host also adds store and customer tokens,
            // then publishes an event so that plugins can add more.
            await _messageTokenProvider.AddOrderTokensAsync(tokens, order, languageId);
            ids.Add(await SendNotificationAsync(template, emailAccount, languageId, tokens, billingAddress.Email,
                $"{billingAddress.FirstName} {billingAddress.LastName}".Trim(), attachmentFilePath, attachmentFileName));
        }
        return ids;
    }

    protected virtual string Replace(string template, IEnumerable<Token> tokens, bool htmlEncode)
    {
        var text = template ?? string.Empty;
        foreach (var token in tokens)
        {
            var value = Convert.ToString(token.Value, System.Globalization.CultureInfo.CurrentCulture) ?? string.Empty;
            text = text.Replace($"%{token.Key}%", htmlEncode && !token.NeverHtmlEncoded ? System.Net.WebUtility.HtmlEncode(value) : value);
        }
        return text;
    }

    public virtual async Task<int> SendNotificationAsync(MessageTemplate messageTemplate, EmailAccount emailAccount, int languageId, IList<Token> tokens,
        string toEmailAddress, string toName, string? attachmentFilePath = null, string? attachmentFileName = null,
        string? replyToEmailAddress = null, string? replyToName = null, string? fromEmail = null, string? fromName = null, string? subject = null)
    {
        // Subject and body are the template's own texts, because languageId is not used here. The
        // host takes the template's subject, body and BCC addresses in that language.
        var email = new QueuedEmail
        {
            From = !string.IsNullOrEmpty(fromEmail) ? fromEmail : emailAccount.Email,
            FromName = !string.IsNullOrEmpty(fromName) ? fromName : emailAccount.DisplayName,
            To = toEmailAddress,
            ToName = toName,
            ReplyTo = replyToEmailAddress!,
            ReplyToName = replyToName!,
            Subject = Replace(string.IsNullOrEmpty(subject) ? messageTemplate.Subject : subject, tokens, false),
            Body = Replace(messageTemplate.Body, tokens, true),
            AttachmentFilePath = attachmentFilePath!,
            AttachmentFileName = attachmentFileName!,
            EmailAccountId = emailAccount.Id,
            CreatedOnUtc = DateTime.UtcNow
        };
        await _queuedEmailRepository.InsertAsync(email);
        return email.Id;
    }
}

/// <summary>
/// The host's SMTP client factory and queued-e-mail service; the parts name them in constructors only.
/// </summary>
public interface ISmtpBuilder
{
}

public partial class SmtpBuilder : ISmtpBuilder
{
}

public interface IQueuedEmailService
{
}

public partial class QueuedEmailService : IQueuedEmailService
{
}

public interface IEmailSender
{
    Task SendEmailAsync(EmailAccount emailAccount, string subject, string body, string fromAddress, string fromName, string toAddress, string toName,
        string? replyTo = null, string? replyToName = null, IEnumerable<string>? bcc = null, IEnumerable<string>? cc = null,
        string? attachmentFilePath = null, string? attachmentFileName = null, int attachedDownloadId = 0, IDictionary<string, string>? headers = null);
}

/// <summary>
/// The host's SMTP sender. There is no SMTP server here, so sending fails (and the send task logs
/// it) unless a part replaces the sender.
/// </summary>
public partial class EmailSender : IEmailSender
{
    public EmailSender(IDownloadService downloadService, Nop.Core.Infrastructure.INopFileProvider fileProvider, ISmtpBuilder smtpBuilder)
    {
    }

    public virtual Task SendEmailAsync(EmailAccount emailAccount, string subject, string body, string fromAddress, string fromName, string toAddress, string toName,
        string? replyTo = null, string? replyToName = null, IEnumerable<string>? bcc = null, IEnumerable<string>? cc = null,
        string? attachmentFilePath = null, string? attachmentFileName = null, int attachedDownloadId = 0, IDictionary<string, string>? headers = null) =>
        throw new NotSupportedException("No SMTP server is configured.");
}

/// <summary>
/// Sends the queued e-mails not sent yet (three tries each) through the e-mail sender.
/// </summary>
public partial class QueuedMessagesSendTask : Nop.Services.ScheduleTasks.IScheduleTask
{
    private readonly IEmailAccountService _emailAccountService;
    private readonly IEmailSender _emailSender;
    private readonly Nop.Services.Logging.ILogger _logger;
    private readonly IRepository<QueuedEmail> _queuedEmailRepository;

    public QueuedMessagesSendTask(IEmailAccountService emailAccountService, IEmailSender emailSender, Nop.Services.Logging.ILogger logger,
        IRepository<QueuedEmail> queuedEmailRepository)
    {
        _emailAccountService = emailAccountService;
        _emailSender = emailSender;
        _logger = logger;
        _queuedEmailRepository = queuedEmailRepository;
    }

    public virtual async Task ExecuteAsync()
    {
        // Every unsent e-mail with fewer than three tries is taken, in id order. The host loads at
        // most 500 per run, highest priority first, and holds back e-mails delayed to a later
        // time.
        var queue = _queuedEmailRepository.Table.Where(e => e.SentOnUtc == null && e.SentTries < 3).OrderBy(e => e.Id).ToList();
        foreach (var queuedEmail in queue)
        {
            try
            {
                var emailAccount = await _emailAccountService.GetEmailAccountByIdAsync(queuedEmail.EmailAccountId);
                // No copy addresses are passed here. The host splits the queued e-mail's Bcc and
                // CC lists on semicolons and sends to those addresses too.
                await _emailSender.SendEmailAsync(emailAccount, queuedEmail.Subject, queuedEmail.Body, queuedEmail.From, queuedEmail.FromName,
                    queuedEmail.To, queuedEmail.ToName, queuedEmail.ReplyTo, queuedEmail.ReplyToName, null, null,
                    queuedEmail.AttachmentFilePath, queuedEmail.AttachmentFileName);
                queuedEmail.SentOnUtc = DateTime.UtcNow;
            }
            catch (Exception exception)
            {
                await _logger.ErrorAsync($"Error sending e-mail. {exception.Message}", exception);
            }
            finally
            {
                queuedEmail.SentTries++;
                await _queuedEmailRepository.UpdateAsync(queuedEmail);
            }
        }
    }
}
