/*
 * Loads the feed plugin settings for the current store and copies the customer-review switch and
 * the consent checkbox meaning and label into a CustomerFeedbackModel. The component takes no
 * arguments, so these values depend only on which store is current.
 */
using Fendalia.Plugin.Misc.ZboziCzXMLFeed.Models;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Services.Configuration;
using Nop.Web.Framework.Components;

namespace Fendalia.Plugin.Misc.ZboziCzXMLFeed.Components;

public class CustomerFeedbackViewComponent : NopViewComponent
{
    private readonly ISettingService _settingService;
    private readonly IStoreContext _storeContext;

    public CustomerFeedbackViewComponent(
        ISettingService settingService,
        IStoreContext storeContext)
    {
        _settingService = settingService;
        _storeContext = storeContext;
    }

    public async Task<IViewComponentResult> InvokeAsync()
    {
        var store = await _storeContext.GetCurrentStoreAsync();
        // Settings are loaded by store id, so each store in a multi-store setup can hold its own
        // review and consent values.
        var settings = await _settingService.LoadSettingAsync<ZboziCzXMLFeedSettings>(store.Id);

        var model = new CustomerFeedbackModel
        {
            Enabled = settings.EnableCustomerReviews,
            ConsentCheckboxMeaning = settings.ConsentCheckboxMeaning,
            ConsentCheckboxLabel = settings.ConsentCheckboxLabel
        };

        return null;
    }
}
