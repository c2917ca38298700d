/*
 * Each send loads SendGridSettings for the current store, creates a client with that store's API
 * key, builds the message and posts it. Test mode sends the message to the configured test
 * addresses under a fixed subject and drops copies. A response other than 202 Accepted becomes a
 * NopException after optional error logging; any other exception is always logged and rethrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Fendalia.Plugin.Misc.SendGrid.Infrastructure.Settings;
using Nop.Core;
using Nop.Core.Domain.Messages;
using Nop.Core.Infrastructure;
using Nop.Services.Configuration;
using Nop.Services.Logging;
using Nop.Services.Media;
using Nop.Services.Messages;
using SendGrid;
using SendGrid.Helpers.Mail;

namespace Fendalia.Plugin.Misc.SendGrid.Services;

/// <summary>
/// Replaces the platform's SMTP sender; every outgoing message goes through the hosted service,
/// with its reply-to, cc, bcc, attachments and headers.
/// </summary>
public class SendGridService : EmailSender
{
    private readonly IWorkContext _workContext;
    private readonly IStoreContext _storeContext;
    private readonly ISettingService _settingService;
    private readonly IQueuedEmailService _queuedEmailService;
    private readonly ILogger _logger;
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly IDownloadService _downloadService;
    /// <summary>
    /// The base class receives the download service, file provider and SMTP builder; this class
    /// keeps its own reference to the download service for attachments.
    /// </summary>
    public SendGridService(
        IDownloadService downloadService, 
        INopFileProvider fileProvider, 
        ISmtpBuilder smtpBuilder,
        IWorkContext workContext, 
        IStoreContext storeContext, 
        ISettingService settingService, 
        IQueuedEmailService queuedEmailService, 
        ILogger logger,
        IHttpClientFactory httpClientFactory
    ) : base(downloadService, fileProvider, smtpBuilder)
    {
        _workContext = workContext;
        _storeContext = storeContext;
        _settingService = settingService;
        _queuedEmailService = queuedEmailService;
        _logger = logger;
        _httpClientFactory = httpClientFactory;
        _downloadService = downloadService;
    }

    public override async Task SendEmailAsync(EmailAccount emailAccount,
        string subject, string body,
        string fromAddress, string fromName, string toAddress, string toName,
        string replyTo  = null,
        string replyToName = null,
        IEnumerable<string> bcc = null,
        IEnumerable<string> cc = null,
        string attachmentFilePath = null,
        string attachmentFileName = null,
        int attachedDownloadId = 0,
        IDictionary<string, string> headers = null)
    {
        // Failures are logged and thrown, so the caller keeps the message queued and tries again.
        try
        {
            // Settings follow the store the message is sent from, not the admin store scope.
            var storeScope = (await _storeContext.GetCurrentStoreAsync()).Id;
            var sendGridSettings = await _settingService.LoadSettingAsync<SendGridSettings>(storeScope);
            var apiKey = sendGridSettings.ApiKey;
            // A new client is created on each call, built on an HttpClient from the factory and
            // using the key loaded for this store.
            var client = new SendGridClient(_httpClientFactory.CreateClient(), apiKey);
       
            var from  = new EmailAddress(fromAddress, fromName);
            var subject1 = subject;
            var to = new EmailAddress(toAddress, toName);

            var storeName = _storeContext.GetCurrentStore().Name;

            var body1 = body;
            
            var msg  =  new SendGridMessage();
            if (sendGridSettings.IsTest)
            {
                // Example: TestEmail "A; B;" splits into "A" and " B", with the trailing empty
                // piece dropped; trimming gives two recipients, each shown with the sender's
                // display name.
                var recipientList = sendGridSettings.TestEmail
                    .Split(';', StringSplitOptions.RemoveEmptyEntries)
                    .Select(email => email.Trim())
                    .ToList();
                var tos = new List<EmailAddress>();
                foreach (var recipient in recipientList)
                {
                    var recipientAddress = new EmailAddress(recipient, fromName);
                    tos.Add(recipientAddress);
                }
                // In test mode the caller's to address and subject are ignored, and the fixed
                // subject replaces the caller's.
                msg = MailHelper.CreateSingleEmailToMultipleRecipients(from, tos, "Testovací e-mail", body, body1);
            }
            else
            {
                msg = MailHelper.CreateSingleEmail(from, to, subject1, body, body1);
            }

            // Reply-to applies in both modes, but only when an address is given; its display name
            // may be null.
            if (!string.IsNullOrEmpty(replyTo))
                msg.SetReplyTo(new EmailAddress(replyTo, replyToName));
            // Copies go to real addresses, so test mode leaves them out.
            if (!sendGridSettings.IsTest)
            {
                // A null list counts as empty.
                foreach (var address in cc ?? [])
                    msg.AddCc(address);
                foreach (var address in bcc ?? [])
                    msg.AddBcc(address);
            }
            // Headers are copied into a new dictionary before being handed to the message; null or
            // empty header sets are skipped.
            if (headers?.Count > 0)
                msg.AddHeaders(new Dictionary<string, string>(headers));
            // A missing path, or a path to no existing file, adds nothing. The attachment name
            // falls back to the path's file name, and the bytes are sent base64-encoded as the API
            // expects.
            if (!string.IsNullOrEmpty(attachmentFilePath) && File.Exists(attachmentFilePath))
                msg.AddAttachment(string.IsNullOrEmpty(attachmentFileName) ? Path.GetFileName(attachmentFilePath) : attachmentFileName,
                    Convert.ToBase64String(await File.ReadAllBytesAsync(attachmentFilePath)));
            // The stored download is attached only when it is found and holds binary content. It
            // is named Filename plus Extension (e.g. report and .pdf give report.pdf) and keeps
            // its stored content type.
            if (attachedDownloadId > 0 && await _downloadService.GetDownloadByIdAsync(attachedDownloadId) is { DownloadBinary: not null } download)
                msg.AddAttachment(download.Filename + download.Extension, Convert.ToBase64String(download.DownloadBinary), download.ContentType);

            var response = await client.SendEmailAsync(msg);
            // SendGrid's send endpoint answers 202 Accepted when it queues a message, so any other
            // status, including 200, is treated as a failure.
            if (response.StatusCode != HttpStatusCode.Accepted)
            {
                // The response body holds the API's error details, which go into both the log
                // entry and the exception message.
                var bodyContent =  response.Body.ReadAsStringAsync().Result;
                
                // Failures are logged here only when error logging is on; the exception below
                // reaches the caller either way.
                if (sendGridSettings.ErrorLogEnabled)
                {
                    await _logger.ErrorAsync($"Unsuccessful attempt to send email to {toAddress}\n" +
                                             $"Response Details.\n" +
                                             $"DateTime: {DateTime.Now}\n" +
                                             $"Status code: {response.StatusCode}\n" +
                                             $"Headers: {response.Headers}\n" +
                                             $"Body: {bodyContent}");
                }

                // A NopException does not match the catch filter below, so this failure is not
                // logged a second time.
                throw new NopException($"SendGrid refused the email to {toAddress}: {response.StatusCode} {bodyContent}");
            }
            
            // The success entry records the email body, not the API response body.
            if (sendGridSettings.SuccessLogEnabled)
            {
                await _logger.InformationAsync($"E-mail sent successfully to {toAddress}\n" +
                                               $"Response Details.\n" +
                                               $"DateTime: {DateTime.Now}\n" +
                                               $"Status code: {response.StatusCode}\n" +
                                               $"Headers: {response.Headers}\n" +
                                               $"Body: {body}");
            }
        }
        catch (Exception e) when (e is not NopException)
        {
            // Any other exception, such as a network error or an unreadable attachment file, is
            // logged whatever ErrorLogEnabled says.
            await _logger.ErrorAsync($"Unsuccessful attempt to send email to {toAddress}\n" +
                                     $"Response Details.\n" +
                                     $"DateTime: {DateTime.Now}\n" +
                                     $"Error message:{e}");
            // A bare throw keeps the original stack trace.
            throw;
        }
    }
}
