using System;
using System.Linq;
using System.Threading.Tasks;
using Fendalia.Plugin.Misc.XMLFeeds;
using Fendalia.Plugin.Misc.XMLFeeds.Models;
using Nop.Core;
using Nop.Services.Configuration;
using Nop.Services.Stores;

namespace Fendalia.Plugin.Misc.XMLFeeds.Services;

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
        // 1️⃣ hostname z requestu
        var host = new Uri(_webHelper.GetStoreLocation())
            .Host
            .Replace("www.", "")
            .ToLower();

        // 2️⃣ najdi store, ktorého Url má rovnaký host (inak prvý store)
        var stores = await _storeService.GetAllStoresAsync();

        // A store Url that is blank, or that Uri cannot parse, never matches; the caught exception
        // just counts as no match.
        var store = stores.FirstOrDefault(x =>
        {
            if (string.IsNullOrWhiteSpace(x.Url))
                return false;

            try
            {
                var storeHost = new Uri(x.Url)
                    .Host
                    .Replace("www.", "")
                    .ToLower();

                return storeHost == host;
            }
            catch
            {
                return false;
            }
        }) ?? stores.FirstOrDefault();

        var settings = await _settingService.LoadSettingAsync<XMLFeedsSettings>(store.Id);

        if (settings == null || !settings.EnableFeed)
            return new FeedRequestResult { IsValid = false };

        var expected = (settings.FeedAddress ?? "feed").Trim().ToLower();

        path = (path ?? "").Trim().ToLower();

        // This is a prefix test on trimmed, lowercased values. With FeedAddress " Feed " or unset,
        // "feed.xml" and "feed/sk" pass, while "xml/feed" fails.
        if (!path.StartsWith(expected))
            return new FeedRequestResult { IsValid = false };

        return new FeedRequestResult
        {
            IsValid = true,
            StoreId = store.Id,
            Settings = settings
        };
    }
}
