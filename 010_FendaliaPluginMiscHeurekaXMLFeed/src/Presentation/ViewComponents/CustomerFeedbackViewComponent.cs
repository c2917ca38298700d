/*
 * Reads the current store's plugin settings and copies the verified-customers switch and the
 * consent checkbox meaning and label into a new CustomerFeedbackModel, all within the async
 * InvokeAsync call.
 */
using Fendalia.Plugin.Misc.HeurekaXMLFeed.Presentation.Models;
using Microsoft.AspNetCore.Mvc;
using Nop.Services.Configuration;
using Nop.Core;
using Nop.Web.Framework.Components;

namespace Fendalia.Plugin.Misc.HeurekaXMLFeed.Presentation.ViewComponents
{
    public class CustomerFeedbackViewComponent : NopViewComponent
    {
        private readonly ISettingService _settingService;
        private readonly IStoreContext _storeContext;

        public CustomerFeedbackViewComponent(ISettingService settingService, IStoreContext storeContext)
        {
            _settingService = settingService;
            _storeContext = storeContext;
        }

        public async Task<IViewComponentResult> InvokeAsync()
        {
            var store = await _storeContext.GetCurrentStoreAsync();
            // Settings are loaded by store id, so each store in a multi-store install can hold its
            // own values.
            var feedSettings = await _settingService.LoadSettingAsync<HeurekaXMLFeedSettings>(store.Id);
            var model = new CustomerFeedbackModel();

            model.Enabled = feedSettings.EnableHeurekaVerifiedCustomers;
            model.ConsentCheckboxMeaning = feedSettings.ConsentCheckboxMeaning;
            model.ConsentCheckboxLabel = feedSettings.ConsentCheckboxLabel;
            return null;
        }
    }
}
