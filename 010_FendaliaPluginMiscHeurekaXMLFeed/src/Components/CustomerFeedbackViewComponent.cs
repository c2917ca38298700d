/*
 * Builds the customer-feedback widget model from the plugin settings of the store serving the
 * current request. It resolves the current store id, loads HeurekaXMLFeedSettings scoped to that
 * store, and copies the verified-customers switch plus the consent checkbox meaning and label into
 * a CustomerFeedbackModel.
 */
using Fendalia.Plugin.Misc.HeurekaXMLFeed.Models;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Core.Domain.Customers;
using Nop.Services.Configuration;
using Nop.Web.Framework.Components;

namespace Fendalia.Plugin.Misc.HeurekaXMLFeed.Components;

/// <summary>
/// Represents the view component for customer feedback settings.
/// </summary>
public class CustomerFeedbackViewComponent : NopViewComponent
{
    private readonly IStoreContext _storeContext;
    private readonly ISettingService _settingService;

    public CustomerFeedbackViewComponent(ISettingService settingService,
        IStoreContext storeContext)
    {
        _settingService = settingService;
        _storeContext = storeContext;
    }

    public async Task<IViewComponentResult> InvokeAsync()
    {
        var storeScope = (await _storeContext.GetCurrentStoreAsync()).Id;
        // Settings are loaded per store id, so each store can carry its own enable flag and
        // consent wording.
        var heurekaSettings = await _settingService.LoadSettingAsync<HeurekaXMLFeedSettings>(storeScope);

        var model = new CustomerFeedbackModel
        {
            Enabled = heurekaSettings.EnableHeurekaVerifiedCustomers,
            ConsentCheckboxMeaning = heurekaSettings.ConsentCheckboxMeaning,
            ConsentCheckboxLabel = heurekaSettings.ConsentCheckboxLabel
        };

        return null;
    }
}
