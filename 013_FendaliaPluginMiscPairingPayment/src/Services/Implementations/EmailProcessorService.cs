/*
 * Runs one polling pass over a POP3 mailbox and turns matching payment emails into paid orders.
 * ProcessEmailsAsync loads the plugin settings for the active store scope, connects and calls
 * FetchUnseenMessagesAsync. That method downloads each message whose UID has no Processed or
 * Failed record and whose subject passes the filter, inserting an Unprocessed ProcessedEmail row
 * for it. After disconnecting, each downloaded message is extracted by EmailExtractorService and
 * handed to OrderProcessorService, and its row is updated to Processed or Failed. The
 * _subjectFilter field carries the setting into the fetch, so it must be set before fetching.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Fendalia.Plugin.Misc.PairingPaymentsCeskaSporitelna.Core.Domain;
using Fendalia.Plugin.Misc.PairingPaymentsCeskaSporitelna.Infrastructure.Settings;
using Nop.Core;
using Nop.Data;
using Nop.Services.Configuration;
using Nop.Services.Logging;
using OpenPop.Mime;
using OpenPop.Pop3;

namespace Fendalia.Plugin.Misc.PairingPaymentsCeskaSporitelna.Services.Implementations;

/// <summary>
/// Service for processing payment emails from the payment confirmation system.
/// </summary>
public class EmailProcessorService
{
    private readonly EmailExtractorService _emailExtractorService;
    private readonly OrderProcessorService _orderProcessorService;
    private readonly IStoreContext _storeContext;
    private readonly ISettingService _settingService;
    private readonly ILogger _logger;
    private readonly IRepository<ProcessedEmail> _processedEmailRepository;
    /// <summary>
    /// Written on each run from settings before FetchUnseenMessagesAsync reads it; null or empty
    /// means no subject filtering.
    /// </summary>
    private string _subjectFilter;

    /// <summary>
    /// Initializes a new instance of the <see cref="EmailProcessorService"/> class.
    /// </summary>
    public EmailProcessorService(
        EmailExtractorService emailExtractorService,
        OrderProcessorService orderProcessorService,
        ILogger logger,
        IRepository<ProcessedEmail> processedEmailRepository,
        ISettingService settingService,
        IStoreContext storeContext)
    {
        _emailExtractorService = emailExtractorService;
        _orderProcessorService = orderProcessorService;
        _processedEmailRepository = processedEmailRepository;
        _logger = logger;
        _settingService = settingService;
        _storeContext = storeContext;
    }

    /// <summary>
    /// Processes payment emails asynchronously.
    /// </summary>
    public async Task ProcessEmailsAsync()
    {
        try
        {
            var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
            var settings = await _settingService.LoadSettingAsync<PaymentEmailConfirmationSettings>(storeScope);
            // All three POP3 values are required; the port and SSL flag are used as loaded,
            // without checks.
            if (settings == null ||
                string.IsNullOrEmpty(settings.Pop3EmailServer) ||
                string.IsNullOrEmpty(settings.Pop3Username) ||
                string.IsNullOrEmpty(settings.Pop3Password))
            {
                _logger.Error("PaymentEmailConfirmationPlugin Error: POP3 settings are invalid. Payment emails not processed.");
                return;
            }

            _subjectFilter = settings.SubjectFilter;
            var pop3Server = settings.Pop3EmailServer;
            var pop3Port = settings.Pop3Port;
            var useSSL = settings.UseSSL;
            var pop3Username = settings.Pop3Username;
            var pop3Password = settings.Pop3Password;

            using var client = new Pop3Client();
            client.Connect(pop3Server, pop3Port, useSSL);
            client.Authenticate(pop3Username, pop3Password);

            var (messages, processedEmails) = await FetchUnseenMessagesAsync(client);

            // Disconnecting here works because GetMessage has already downloaded each full
            // message. This code marks no message for deletion, so the stored UID statuses are
            // what stop reprocessing on the next run.
            client.Disconnect();

            if (messages.Count == 0)
            {
                _logger.Information("PairingPaymentsCeskaSporitelna: No new emails to process.");
                return;
            }

            // Messages are processed concurrently. Each body has its own try/catch, so a failing
            // message is logged and does not stop the rest, and the completion log below runs only
            // after all have finished.
            await Parallel.ForEachAsync(messages, async (message, token) =>
            {
                try
                {
                    // Find existing email record
                    var existingEmail = processedEmails.FirstOrDefault(e => e.MessageId == message.Headers.MessageId);
                    // The row is matched by Message-ID against the rows just inserted by the
                    // fetch, not by UID.
                    if (existingEmail == null)
                    {
                        _logger.Error(
                            $"PairingPaymentsCeskaSporitelna: Could not find PaymentEmail to proccess. MessageId = {message.Headers.MessageId}");
                    }

                    // Process email content
                    if (!_emailExtractorService.TryExtractEmail(message, out var parsedEmail))
                    {
                        // Email parsing failed
                        existingEmail.Status = EmailProcessingStatus.Failed.ToStatusString();
                        existingEmail.ProcessedAt = DateTime.UtcNow;
                        // A parse failure is saved as Failed, which puts its UID into the excluded
                        // set on later runs, so the email is not retried.
                        await _processedEmailRepository.UpdateAsync(existingEmail);
                        return;
                    }

                    // Process the order
                    var isOrderProcessed =
                        await _orderProcessorService.ProcessOrderAsync(parsedEmail.OrderNumber, parsedEmail.Amount);

                    //Update the existing ProcessedEmail record
                    DateTime.TryParse(parsedEmail.PaymentDateTime, out var paymentDateTime);
                    // PaymentDateTime holds the extractor's text form of the Date header; if
                    // TryParse fails, the stored value is default(DateTime).
                    existingEmail.OrderNumber = parsedEmail.OrderNumber;
                    existingEmail.Amount = parsedEmail.Amount;
                    existingEmail.PaymentDateTime = paymentDateTime;
                    existingEmail.ProcessedAt = DateTime.UtcNow;

                    // Only a true result from the order step counts as Processed; an unknown
                    // order, an amount mismatch or an already paid order all end as Failed.
                    if (isOrderProcessed)
                    {
                        existingEmail.Status = EmailProcessingStatus.Processed.ToStatusString();
                    }
                    else
                    {
                        existingEmail.Status = EmailProcessingStatus.Failed.ToStatusString();
                    }

                    await _processedEmailRepository.UpdateAsync(existingEmail);
                }
                catch (Exception ex)
                {
                    _logger.Error(
                        $"PaymentEmailConfirmationPlugin: Error processing email with Message ID: {message.Headers.MessageId}",
                        ex);
                }
            });

            _logger.Information(
                "PaymentEmailConfirmationPlugin: Email processing completed successfully.");
        }
        catch (Exception ex)
        {
            _logger.Error("PaymentEmailConfirmationPlugin Critical error during email processing.",
                ex);
        }
    }

    /// <summary>
    /// Fetches new email messages from the server.
    /// </summary>
    private async Task<(List<Message> NewMessages, List<ProcessedEmail> NewProcessedEmails)>
        FetchUnseenMessagesAsync(Pop3Client client)
    {
        var uids = client.GetMessageUids();
        var newMessages = new List<Message>();
        var newProcessedEmails = new List<ProcessedEmail>();

        // Statuses are lower-cased on both sides so the query matches them regardless of stored
        // casing. Unprocessed rows are not excluded, so a message left Unprocessed by an
        // interrupted run is fetched again.
        var successStatus = EmailProcessingStatus.Processed.ToStatusString().ToLower();
        var failedStatus = EmailProcessingStatus.Failed.ToStatusString().ToLower();
        var processedUids = await _processedEmailRepository.Table
            .Where(e => uids.Contains(e.Uid) &&
                        (e.Status.ToLower() == successStatus || e.Status.ToLower() == failedStatus))
            .Select(e => e.Uid)
            .ToListAsync();

        foreach (var uid in uids)
        {
            if (processedUids.Contains(uid))
                continue;

            // POP3 message numbers start at 1 and follow the UID list order, so the message number
            // is the list index plus one: for UIDs [a, b, c], UID b gives index 1 and message 2.
            var i = uids.IndexOf(uid) + 1;
            var message = client.GetMessage(i);
            var subject = message.Headers.Subject;

            // Messages whose subject does not contain the filter (ignoring case) get no row, so
            // they are downloaded and skipped again on every run.
            if (string.IsNullOrEmpty(_subjectFilter) ||
                subject.Contains(_subjectFilter, StringComparison.OrdinalIgnoreCase))
            {
                var processedEmail = new ProcessedEmail
                {
                    Uid = uid,
                    MessageId = message.Headers.MessageId,
                    ProcessedAt = DateTime.UtcNow,
                    Status = EmailProcessingStatus.Unprocessed.ToStatusString()
                };

                // The row is stored as Unprocessed before parsing starts; ProcessedAt here is the
                // fetch time and is overwritten when the outcome is saved.
                await _processedEmailRepository.InsertAsync(processedEmail);

                newProcessedEmails.Add(processedEmail);
                newMessages.Add(message);
            }
        }

        return (newMessages, newProcessedEmails);
    }
}
