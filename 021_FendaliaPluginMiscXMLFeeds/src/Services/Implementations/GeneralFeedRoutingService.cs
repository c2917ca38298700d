using System;
using System.Linq;
using System.Threading.Tasks;
using Fendalia.Plugin.Misc.XMLFeeds.Infrastructure.Settings;
using Fendalia.Plugin.Misc.XMLFeeds.Presentation.Models;
using Fendalia.Plugin.Misc.XMLFeeds.Services.Interfaces;
using Nop.Core;
using Nop.Core.Domain.Stores;
using Nop.Services.Configuration;
using Nop.Services.Stores;

namespace Fendalia.Plugin.Misc.XMLFeeds.Services.Implementations;

public class GeneralFeedRoutingService : IGeneralFeedRoutingService
{
    private readonly IStoreService _storeService;
    private readonly IWebHelper _webHelper;
    private readonly ISettingService _settingService;

    public GeneralFeedRoutingService(
        IStoreService storeService,
        IWebHelper webHelper,
        ISettingService settingService)
    {
        _storeService = storeService;
        _webHelper = webHelper;
        _settingService = settingService;
    }

    public async Task<FeedRequestResult> ResolveFeedRequestAsync(string path)
    {
        var currentHost = new Uri(_webHelper.GetStoreLocation())
            .Host.Replace("www.", "")
            .ToLower();

        var stores = await _storeService.GetAllStoresAsync();

        var store = stores.FirstOrDefault(x =>
        {
            if (string.IsNullOrWhiteSpace(x.Url))
                return false;

            try
            {
                return new Uri(x.Url).Host.Replace("www.", "").ToLower() == currentHost;
            }
            catch
            {
                return false;
            }
        }) ?? stores.FirstOrDefault();

        var settings = await _settingService.LoadSettingAsync<XMLFeedsSettings>(store.Id);
        if (settings == null || !settings.EnableFeed)
            return new FeedRequestResult { IsValid = false };

        // A null FeedAddress falls back to "feed". This is a prefix match: with "feeds/products",
        // the path " Feeds/Products/all " becomes "feeds/products/all" and is accepted.
        var configuredPath = (settings.FeedAddress ?? "feed").Trim().ToLower();
        path = (path ?? "").Trim().ToLower();

        if (!path.StartsWith(configuredPath))
            return new FeedRequestResult { IsValid = false };

        return new FeedRequestResult
        {
            IsValid = true,
            StoreId = store.Id,
            Settings = settings
        };
    }
}
