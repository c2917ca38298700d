/*
 * Moves SendGrid settings between storage and the admin form for the store scope the admin has
 * selected. PrepareModelAsync loads the settings for that scope into a ConfigurationModel and,
 * when a single store is chosen, marks which fields have store-level values. SaveAsync loads the
 * same scope and copies the form values onto it. It then writes each field according to its
 * override flag and clears the settings cache, so the next load sees the change.
 */
using System.Threading.Tasks;
using Fendalia.Plugin.Misc.SendGrid.Infrastructure.Settings;
using Fendalia.Plugin.Misc.SendGrid.Presentation.Models;
using Fendalia.Plugin.Misc.SendGrid.Services.Interfaces;
using Nop.Core;
using Nop.Services.Configuration;

namespace Fendalia.Plugin.Misc.SendGrid.Services.Implementations;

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
        // The scope is 0 when the admin works on all stores and a store id otherwise. Loading with
        // a store id gives that store's values where they exist and the shared values elsewhere.
        var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
        var settings = await _settingService.LoadSettingAsync<SendGridSettings>(storeScope);
        var model = new ConfigurationModel
        {
            ApiKey = settings.ApiKey,
            SuccessLogEnabled = settings.SuccessLogEnabled,
            ErrorLogEnabled = settings.ErrorLogEnabled,
            IsTest = settings.IsTest,
            TestEmail = settings.TestEmail,
            ActiveStoreScopeConfiguration = storeScope
        };
        // Override flags only apply to a chosen store, so with scope 0 they stay false.
        if (storeScope > 0)
        {
            // Each check asks whether that property has a stored value under the store id. For
            // example, an API key saved for store 2 gives true, while store 3 falls back to the
            // shared key and gets false.
            model.ApiKey_OverrideForStore =
                await _settingService.SettingExistsAsync(settings, x => x.ApiKey, storeScope);
            model.SuccessLogEnabled_OverrideForStore =
                await _settingService.SettingExistsAsync(settings, x => x.SuccessLogEnabled, storeScope);
            model.ErrorLogEnabled_OverrideForStore =
                await _settingService.SettingExistsAsync(settings, x => x.ErrorLogEnabled, storeScope);
            model.IsTest_OverrideForStore =
                await _settingService.SettingExistsAsync(settings, x => x.IsTest, storeScope);
            model.TestEmail_OverrideForStore =
                await _settingService.SettingExistsAsync(settings, x => x.TestEmail, storeScope);
        }

        return model;
    }

    public async Task SaveAsync(ConfigurationModel model)
    {
        var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
        // The settings object is reloaded for the same scope rather than built from the model, and
        // then each mapped field is overwritten with its posted value.
        var settings = await _settingService.LoadSettingAsync<SendGridSettings>(storeScope);
        settings.ApiKey = model.ApiKey;
        settings.SuccessLogEnabled = model.SuccessLogEnabled;
        settings.ErrorLogEnabled = model.ErrorLogEnabled;
        settings.IsTest = model.IsTest;
        settings.TestEmail = model.TestEmail;
        
        // With scope 0, each field is saved as the shared value. With a store scope, a field is
        // saved for that store when its flag is set, and its store value is deleted when the flag
        // is not set. For example, unticking ApiKey for store 2 makes store 2 use the shared key
        // again. The false argument leaves cache clearing to the single call at the end.
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.ApiKey,
            model.ApiKey_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.SuccessLogEnabled,
            model.SuccessLogEnabled_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.ErrorLogEnabled,
            model.ErrorLogEnabled_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.IsTest,
            model.IsTest_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.TestEmail,
            model.TestEmail_OverrideForStore, storeScope, false);
        // A single cache clear after all five writes makes later loads read the new values instead
        // of cached ones.
        await _settingService.ClearCacheAsync();
    }
}
