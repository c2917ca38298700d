/*
 * Creates or refreshes the order-payment-mismatch message template and deletes it again; its
 * subject and body hold %...% placeholder tokens for the store name, order number and amounts.
 */
using System.Threading.Tasks;
using Nop.Core;
using Nop.Core.Domain.Messages;
using Nop.Services.Messages;

namespace Fendalia.Plugin.Misc.PairingPaymentsCeskaSporitelna.Infrastructure.Data.Mapping;

public class MessageTemplateManager
{
    private readonly IMessageTemplateService _messageTemplateService;
    private readonly IStoreContext _storeContext;

    public MessageTemplateManager(
        IMessageTemplateService messageTemplateService,
        IStoreContext storeContext)
    {
        _messageTemplateService = messageTemplateService;
        _storeContext = storeContext;
    }

    /// <summary>
    /// Looks the template up by name within the current store. If there is none, it inserts a new
    /// active template and returns; otherwise it overwrites only Subject and Body and keeps the
    /// stored activity and email-account settings.
    /// </summary>
    public async Task InsertOrUpdateTemplateAsync()
    {
        var store = await _storeContext.GetCurrentStoreAsync();
        // Only the first match is used, so any other template with the same name in this store is
        // left untouched.
        var template = (await _messageTemplateService.GetMessageTemplatesByNameAsync("EmailPayment.OrderPaymentMismatchNotification", store.Id)).FirstOrDefault();
        if (template == null)
        {
            template = new MessageTemplate
            {
                Name = "EmailPayment.OrderPaymentMismatchNotification",
                Subject = "%Store.Name%  Order payment mismatch for order %OrderNumber%",
                Body = "There was a mismatch between the expected order total and the received payment.<br/>Order: %OrderNumber%<br/>Expected: %ExpectedAmount%<br/>Received: %ActualAmount%",
                IsActive = true,
                EmailAccountId = 1
            };
            await _messageTemplateService.InsertMessageTemplateAsync(template);
            return;
        }
        
        // This text must stay identical to the insert branch above, or a fresh install and an
        // update would produce different templates.
        template.Subject = "%Store.Name%  Order payment mismatch for order %OrderNumber%";
        template.Body = "There was a mismatch between the expected order total and the received payment.<br/>Order: %OrderNumber%<br/>Expected: %ExpectedAmount%<br/>Received: %ActualAmount%";
        await _messageTemplateService.UpdateMessageTemplateAsync(template);
    }
    
    public async Task DeleteTemplateAsync()
    {
        // No store id is passed here, so every template with this name is deleted, not just the
        // current store's; an empty result deletes nothing.
        var templates = await _messageTemplateService.GetMessageTemplatesByNameAsync("EmailPayment.OrderPaymentMismatchNotification");

        foreach (var v in templates)
        {
            await _messageTemplateService.DeleteMessageTemplateAsync(v);
        }
    }
}
