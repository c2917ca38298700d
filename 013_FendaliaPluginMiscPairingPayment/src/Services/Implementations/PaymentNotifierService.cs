/*
 * Sends an administrator email when a bank payment's amount differs from the order total.
 * NotifyMismatchAsync loads the plugin settings for the active store scope, takes the first
 * message template named EmailPayment.OrderPaymentMismatchNotification for the current store,
 * builds four tokens, resolves the template's email account and sends the notification to
 * LoggingEmail. A blank LoggingEmail, a missing or inactive template, or a missing email account
 * each ends the call with a warning and nothing sent, without signalling the caller.
 */
using System.Linq;
using System.Threading.Tasks;
using Fendalia.Plugin.Misc.PairingPaymentsCeskaSporitelna.Infrastructure.Settings;
using Nop.Core;
using Nop.Services.Configuration;
using Nop.Services.Logging;
using Nop.Services.Messages;

namespace Fendalia.Plugin.Misc.PairingPaymentsCeskaSporitelna.Services.Implementations;

public class PaymentNotifierService
{
    private readonly IWorkflowMessageService _workflowMessageService;
    private readonly ISettingService _settingService;
    private readonly ILogger _logger;
    private readonly IStoreContext _storeContext;
    private readonly IMessageTemplateService _messageTemplateService;
    private readonly IEmailAccountService _emailAccountService;
    
    public PaymentNotifierService(IWorkflowMessageService workflowMessageService, ISettingService settingService,
        ILogger logger, IStoreContext storeContext, IMessageTemplateService messageTemplateService,
        IEmailAccountService emailAccountService)
    
    {
        _workflowMessageService = workflowMessageService;
        _settingService = settingService;
        _logger = logger;
        _storeContext = storeContext;
        _messageTemplateService = messageTemplateService;
        _emailAccountService = emailAccountService;
    }
    
    public async Task NotifyMismatchAsync(string orderNumber, int customerLanguageID, decimal expectedAmount, decimal actualAmount)
    {
        //Retrieve current store for email
        var store = await _storeContext.GetCurrentStoreAsync();
        
        //Retrieve plugin settings
        var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
        var settings = await _settingService.LoadSettingAsync<PaymentEmailConfirmationSettings>(storeScope);

        //Check if logging email is set in plugin settings
        if (string.IsNullOrWhiteSpace(settings.LoggingEmail))
        {
            await _logger.WarningAsync(
                "PairingPaymentsCeskaSporitelna: Logging email is not configured. Notification not sent.");
            return;
        }

        //Get message template
        var templatesForStore = await _messageTemplateService.GetMessageTemplatesByNameAsync("EmailPayment.OrderPaymentMismatchNotification", store.Id);
        // Only the first template with this name for the store is considered; if it is inactive,
        // no other match is tried.
        var template = templatesForStore.FirstOrDefault();

        if (template == null || !template.IsActive)
        {
            await _logger.WarningAsync("PairingPaymentsCeskaSporitelna" +
                                       ": Message template EmailPayment.OrderPaymentMismatchNotification not found or is inactive.");
            return;
        }

        var storeName = _storeContext.GetCurrentStore().Name;

        //Define the tokens for User template
        var tokens = new[]
        {
            new Token("Store.Name", storeName),
            new Token("OrderNumber", orderNumber),
            new Token("ExpectedAmount", expectedAmount.ToString("C")),
            new Token("ActualAmount", actualAmount.ToString("C"))
        };

        //Retrieve email account for sending notification
        var emailAccount = await _emailAccountService.GetEmailAccountByIdAsync(template.EmailAccountId);
        // The sending account comes from the template's EmailAccountId; a template pointing at a
        // missing account stops the notification here.
        if (emailAccount == null)
        {
            await _logger.WarningAsync("PairingPaymentsCeskaSporitelna: No email account found for template.");
            return;
        }
 
        // The order's customer language id is passed as the notification language, while the
        // recipient is the configured LoggingEmail under the name Admin rather than the customer.
        await _workflowMessageService.SendNotificationAsync(
            template,
            emailAccount,
            customerLanguageID,
            tokens,
            toEmailAddress: settings.LoggingEmail,
            toName: "Admin");

        await _logger.InformationAsync($"PairingPaymentsCeskaSporitelna: Amount mismatch email sent for order {orderNumber}");
    }

}
