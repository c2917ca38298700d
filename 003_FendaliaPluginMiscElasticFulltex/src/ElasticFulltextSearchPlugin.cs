/*
 * Registers the plugin as a nopCommerce misc plugin and handles its install, update and uninstall
 * steps. Install saves one settings record for all stores, with search off and an index name built
 * from the current store's name, and then adds the localization strings. Update only refreshes
 * those strings. Uninstall removes the settings and the plugin's locale resources. Each lifecycle
 * method ends by calling the base implementation.
 */
using Nop.Core;
using Nop.Core.Infrastructure;
using Nop.Services.Common;
using Nop.Services.Localization;
using Nop.Services.Plugins;
using System.Threading.Tasks;
using Nop.Services.Configuration;
using Fendalia.Nop.Utils;
using Fendalia.Plugin.Misc.ElasticFulltextSearch.Services;

namespace Fendalia.Plugin.Misc.ElasticFulltextSearch;

public class ElasticFulltextSearchPlugin : BasePlugin, IMiscPlugin
{
    private readonly ISettingService _settingService;
    private readonly ILocalizationService _localizationService;
    private readonly IWebHelper _webHelper;
    private readonly IStoreContext _storeContext;
    private readonly ElasticUtilsService _elasticUtilsService;
    private readonly ILanguageService _languageService;


    public ElasticFulltextSearchPlugin(ISettingService settingService, ILocalizationService localizationService, IWebHelper webHelper, IStoreContext storeContext, ElasticUtilsService elasticUtilsService, ILanguageService languageService)
    {
        _settingService = settingService;
        _localizationService = localizationService;
        _webHelper = webHelper;
        _storeContext = storeContext;
        _elasticUtilsService = elasticUtilsService;
        _languageService = languageService;
    }
     public override async Task InstallAsync()
    {
        // If there is no current store, or it has no name, the index name is built from the fixed
        // text "DefaultStore" instead.
        var currentStoreName = _storeContext.GetCurrentStore()?.Name ?? "DefaultStore";
        // Store id 0 saves these values as the shared settings for all stores. Search starts
        // inactive, so ElasticProductService keeps using the database search until search is
        // turned on.
        await _settingService.SaveSettingAsync<ElasticFulltextSearchSettings>(new ElasticFulltextSearchSettings
        {
            SearchActive = false,
            ServerAddress = "000.000.00.00.0000",
            IndexedProductsCount = 0,
            IndexSize = 0,
            ConnectionsCount = "0",
            IndexName = _elasticUtilsService.CreateSafeIndexName(currentStoreName)
        }, 0);
        await LocalizationHelper.AddOrUpdateLocalizationAsync<ElasticFulltextSearchPlugin>(_localizationService, _languageService);
        await base.InstallAsync();
    }

    public override async Task UpdateAsync(string currentVersion, string targetVersion)
    {
        await LocalizationHelper.AddOrUpdateLocalizationAsync<ElasticFulltextSearchPlugin>(_localizationService, _languageService);
        await base.UpdateAsync(currentVersion, targetVersion);
    }

    public override async Task UninstallAsync()
    {
        await _settingService.DeleteSettingAsync<ElasticFulltextSearchSettings>();
        
        // Removes every locale resource whose name starts with this prefix, in all languages.
        await _localizationService.DeleteLocaleResourcesAsync($"Plugins.Misc.ElasticFulltextSearch");

        await base.UninstallAsync();
    }

    

    /// <summary>
    /// Builds the admin configuration link by appending the Configure route directly to the store
    /// location.
    /// </summary>
    public override string GetConfigurationPageUrl()
    {
        return
            $"{_webHelper.GetStoreLocation()}Admin/ElasticFulltextSearch/Configure";
    }
}
