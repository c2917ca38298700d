/*
 * Maps SendGridSettings to and from the configuration form for the store scope chosen in the admin
 * panel. Loading reads the settings as seen from that scope and, when a single store is selected,
 * marks which fields hold a store-specific value. Saving copies the form back, writes each field
 * per store and then clears the settings cache once.
 */
using System.Threading.Tasks;
using Fendalia.Plugin.Misc.SendGrid.Models;
using Nop.Core;
using Nop.Services.Configuration;

namespace Fendalia.Plugin.Misc.SendGrid.Services;

public class SendGridAdminService : ISendGridAdminService
{
    private readonly IStoreContext _storeContext;
    private readonly ISettingService _settingService;

    public SendGridAdminService(IStoreContext storeContext, ISettingService settingService)
    {
        _storeContext = storeContext;
        _settingService = settingService;
    }

    public async Task<ConfigurationModel> PrepareModelAsync()
    {
        var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
        var settings = await _settingService.LoadSettingAsync<SendGridSettings>(storeScope);

        var model = new ConfigurationModel()
        {
            ApiKey = settings.ApiKey,
            SuccessLogEnabled = settings.SuccessLogEnabled,
            ErrorLogEnabled = settings.ErrorLogEnabled,
            IsTest = settings.IsTest,
            TestEmail = settings.TestEmail,
            ActiveStoreScopeConfiguration = storeScope,
        };
        // Scope 0 covers all stores, where no per-store override exists. For example, with scope 2
        // and an ApiKey value saved for store 2, ApiKey_OverrideForStore is true and the checkbox
        // shows as checked.
        if (storeScope > 0)
        {
            model.ApiKey_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.ApiKey, storeScope);
            model.SuccessLogEnabled_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.SuccessLogEnabled, storeScope);
            model.ErrorLogEnabled_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.ErrorLogEnabled, storeScope);
            model.IsTest_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.IsTest, storeScope);
            model.TestEmail_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.TestEmail, storeScope);
        }
        
        return model;
    }

    public async Task SaveAsync(ConfigurationModel model)
    {
        var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();

        // Loads for the same scope first, so the settings object starts from the values that scope
        // currently sees.
        var settings = await _settingService.LoadSettingAsync<SendGridSettings>(storeScope);
        settings.ApiKey = model.ApiKey;
        settings.SuccessLogEnabled = model.SuccessLogEnabled;
        settings.ErrorLogEnabled = model.ErrorLogEnabled;
        settings.IsTest = model.IsTest;
        settings.TestEmail = model.TestEmail;
        
        // With a scope above zero and the flag off, the store-specific value is deleted and the
        // store falls back to the shared one; passing false defers cache clearing.
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.ApiKey, model.ApiKey_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.SuccessLogEnabled, model.SuccessLogEnabled_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.ErrorLogEnabled, model.ErrorLogEnabled_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.IsTest, model.IsTest_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.TestEmail, model.TestEmail_OverrideForStore, storeScope, false);

        // One cache clear after all the writes, so later loads, including the sender's, see the
        // new values.
        await _settingService.ClearCacheAsync();
    }
}
