/*
 * Supplies the plugin's admin configuration screen. PrepareModelAsync builds a ConfigurationModel
 * holding the store scope currently selected in the admin. SaveAsync loads the
 * ImportShoptetSettings for that same scope and then clears the setting cache. Both methods read
 * the scope from the injected store context at call time.
 */
using System.Threading.Tasks;
using Fendalia.Plugin.Misc.ImportShoptet.Presentation.Models;
using Fendalia.Plugin.Misc.ImportShoptet.Infrastructure.Settings;
using Fendalia.Plugin.Misc.ImportShoptet.Services.Interfaces;
using Nop.Core;
using Nop.Services.Configuration;
#pragma warning disable CS0108

namespace Fendalia.Plugin.Misc.ImportShoptet.Services.Implementations;

/// <summary>
/// Represents plugin service
/// </summary>
public class ImportShoptetAdminService : IImportShoptetAdminService
{
    #region Fields

    private readonly ISettingService _settingService;
    private readonly IStoreContext _storeContext;

    #endregion

    #region Ctor

    public ImportShoptetAdminService(ISettingService settingService, IStoreContext storeContext)
    {
        _settingService = settingService;
        _storeContext = storeContext;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Prepare the configuration model
    /// </summary>
    /// <returns>Plugin configuration model</returns>
    public async Task<ConfigurationModel> PrepareModelAsync()
    {
        var activeStoreScopeConfiguration = await _storeContext.GetActiveStoreScopeConfigurationAsync();

        return new ConfigurationModel
        {
            ActiveStoreScopeConfiguration = activeStoreScopeConfiguration
        };
    }

    /// <summary>
    /// Save configuration settings
    /// </summary>
    /// <param name="model">Plugin configuration model</param>
    public async Task SaveAsync(ConfigurationModel model)
    {
        // The variable holds the active store scope id, not a settings object. It is passed as the
        // store whose settings are loaded.
        var settings = await _storeContext.GetActiveStoreScopeConfigurationAsync();

        await _settingService.LoadSettingAsync<ImportShoptetSettings>(settings);
        await _settingService.ClearCacheAsync();
    }

    #endregion
}
