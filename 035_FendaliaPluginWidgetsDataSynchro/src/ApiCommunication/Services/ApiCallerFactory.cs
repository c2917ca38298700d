using Fendalia.Plugin.Widgets.DataSynchronization;
using Nop.Core.Domain.Customers;
using Nop.Core;
using Nop.Services.Configuration;

namespace Fendalia.Plugin.Widgets.DataSynchronization.ApiCommunication.Services
{
    /// <summary>
    /// Tato trida slouzi pro nacitani dat z Api a rozdeleni vyvoje do jednotlivych projektu (abych nemusel v NOPu upravovat projekt DATA a nasledne i api)
    /// </summary>
    public sealed class ApiCallerFactory
    {
        private readonly ISettingService _settingService;
        private readonly IStoreContext _storeContext;

        public ApiCallerFactory(ISettingService settingService, IStoreContext storeContext)
        {
            _settingService = settingService;
            _storeContext = storeContext;
        }

        public IApiCaller<T> GetMeCaller<T>(string apiendpoint)
        {
            // Blocks on the async store-scope lookup, because this method is synchronous.
            int storeScope = _storeContext.GetActiveStoreScopeConfigurationAsync().Result;

            // The URL is read per store scope, so different stores can call different servers.
            var apiUrl = _settingService.GetSettingByKey<string>(
                "DataSynchronizationSettings.MS5ApiUrl",
                storeId: storeScope);
            
            // set default value to MS5ApiUrl
            if (string.IsNullOrEmpty(apiUrl))
            {
                // Used when the setting is missing or empty.
                apiUrl = "https://localhost:44370/api/MS5Api";
            }

            // The Authorization header is read from settings per store scope (the built-in one when
            // none is set); only the endpoint name changes from one call to the next.
            var apiAuthorization = _settingService.GetSettingByKey<string>(
                "DataSynchronizationSettings.MS5ApiAuthorization",
                storeId: storeScope) ?? "Basic API_CREDENTIALS_PLACEHOLDER";
            return new ApiCaller<T>(apiUrl, apiAuthorization, apiendpoint);
        }
    }
}
