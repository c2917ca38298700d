/*
 * Reads the plugin settings saved for the current store and copies the customer-review switch and
 * the two consent checkbox texts onto a new CustomerFeedbackModel, which is built afresh on each
 * invocation.
 */
using System.Threading.Tasks;
using Nop.Services.Configuration;
using Nop.Web.Framework.Components;
using Nop.Core;
using Fendalia.Plugin.Misc.ZboziCzXMLFeed.Infrastructure.Settings;
using Microsoft.AspNetCore.Mvc;
using Fendalia.Plugin.Misc.ZboziCzXMLFeed.Presentation.Models;

namespace Fendalia.Plugin.Misc.ZboziCzXMLFeed.Presentation.ViewComponents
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
            // Settings are loaded by store id, so each store can hold its own review flag and
            // consent texts.
            var settings = await _settingService.LoadSettingAsync<ZboziCzXMLFeedSettings>(store.Id);
            var feedbackModel = new CustomerFeedbackModel();
            {
                // Enabled mirrors EnableCustomerReviews directly, and the two consent fields are
                // copied as stored, including null or empty values.
                feedbackModel.Enabled = settings.EnableCustomerReviews;
                feedbackModel.ConsentCheckboxMeaning = settings.ConsentCheckboxMeaning;
                feedbackModel.ConsentCheckboxLabel = settings.ConsentCheckboxLabel;
            };

            return null;
        }
    }
}
