/*
 * Builds a web API caller for one endpoint. It reads the base URL from the plugin setting for the
 * admin's active store scope and falls back to a fixed local URL when that setting is empty or
 * missing.
 */
using Nop.Core;
using Nop.Services.Configuration;

namespace Fendalia.Plugin.Misc.S5SynchroCore
{

	public sealed class ApiCallerFactory
    {
        private readonly ISettingService _settingService;
        private readonly IStoreContext _storeContext;

        public ApiCallerFactory(ISettingService settingService,
			IStoreContext storeContext)
        {
            _settingService = settingService;
            _storeContext = storeContext;
        }


        public IApiCaller<T> GetMeCaller<T>(string apiendpoint)
        {
            var storeScope = _storeContext.GetActiveStoreScopeConfigurationAsync().Result;
            // With the last argument false, a value saved only for the shared scope (store 0) is
            // not read while a specific store is in scope, so the fallback URL is used instead.
            string apiUrl = _settingService.GetSettingByKey<string>("CreateApiRequestSettings.MS5ApiUrl", null, storeScope, false);
            if(string.IsNullOrEmpty(apiUrl))
            {
                apiUrl = "https://localhost:44370/api/MS5Api";
            }

            // Every caller gets the same fixed authorization string, and the endpoint name becomes
            // the path segment appended to the URL.
            return new ApiCaller<T>(apiUrl, "Basic YOUR_BASE64_CREDENTIALS", apiendpoint);
        }
    }
}
