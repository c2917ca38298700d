/*
 * Builds an MS5 API client for a named endpoint. The base URL comes from the store-scoped setting,
 * or from a local address when that setting is empty.
 */
using Fendalia.Plugin.Widgets.DataSynchronization.Shared.Api.Services.Implementations;
using Fendalia.Plugin.Widgets.DataSynchronization.Shared.Api.Services.Interfaces;
using Nop.Core;
using Nop.Services.Configuration;

namespace Fendalia.Plugin.Widgets.DataSynchronization.Shared.Api.Factories;

public sealed class MS5ExternalApiClientFactory
{
    readonly ISettingService _settingService;
    readonly IStoreContext _storeContext;

    public MS5ExternalApiClientFactory(ISettingService settingService, IStoreContext storeContext) 
    {
        _settingService = settingService;
        _storeContext = storeContext;
    }

    public IExternalApiClient<T> GetApiClient<T>(string apiendpoint)
    {
        // The store scope is awaited synchronously through Result so the method can stay
        // synchronous. The resulting id selects which store's URL setting is read.
        var storeTask = _storeContext.GetActiveStoreScopeConfigurationAsync();
        var storeId = storeTask.Result;
        var url = _settingService.GetSettingByKey<string>("DataSynchronizationSettings.MS5ApiUrl", storeId :storeId);
        if (string.IsNullOrEmpty(url))
        {
            url = "https://localhost:44370/api/MS5Api";
        }
        // Every client gets the same fixed Authorization header value. The client appends the
        // endpoint name to the URL on each call.
        var back = new MS5ExternalApiClient<T>(url, "Basic <base64-credentials>", apiendpoint);
        return back;
    }
}
