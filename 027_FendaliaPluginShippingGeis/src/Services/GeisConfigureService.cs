/*
 * Moves GeisSettings between the setting store and the configuration page model at the active
 * store scope chosen in the admin store switcher. Prepare loads that scope's settings and copies
 * each field into a new model. Save loads the same scope, overwrites every field from the posted
 * model, saves, and clears the settings cache so later loads see the new values.
 */
using Fendalia.Plugin.Shipping.Geis.Interfaces;
using Fendalia.Plugin.Shipping.Geis.Models;
using Nop.Core;
using Nop.Services.Configuration;

namespace Fendalia.Plugin.Shipping.Geis.Services;

/// <summary>
/// Reads and writes the plugin settings at the active store scope for the configuration page.
/// </summary>
public class GeisConfigureService : IGeisConfigureService
{
    private readonly ISettingService _settingService;
    private readonly IStoreContext _storeContext;

    public GeisConfigureService(ISettingService settingService, IStoreContext storeContext)
    {
        _settingService = settingService;
        _storeContext = storeContext;
    }

    public async Task<ConfigurationModel> PrepareConfigurationModelAsync()
    {
        // A scope of 0 means the values shared by all stores; any other scope is one store's
        // override.
        var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
        var settings = await _settingService.LoadSettingAsync<GeisSettings>(storeScope);

        return new ConfigurationModel
        {
            ShippingEnabled = settings.ShippingEnabled,
            ApiUrl = settings.ApiUrl,
            ClientCode = settings.ClientCode,
            ClientPassword = settings.ClientPassword,
            DefaultWeight = settings.DefaultWeight,
            DefaultHeight = settings.DefaultHeight,
            DefaultLength = settings.DefaultLength,
            DefaultWidth = settings.DefaultWidth
        };
    }

    public async Task SaveConfigurationAsync(ConfigurationModel model)
    {
        var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
        var settings = await _settingService.LoadSettingAsync<GeisSettings>(storeScope);

        settings.ShippingEnabled = model.ShippingEnabled;
        // The URL and the client code are trimmed, and a null becomes an empty string, so none of
        // these stored settings is null. The password is stored untrimmed, so spaces stay part of
        // it.
        settings.ApiUrl = model.ApiUrl?.Trim() ?? string.Empty;
        settings.ClientCode = model.ClientCode?.Trim() ?? string.Empty;
        settings.ClientPassword = model.ClientPassword ?? string.Empty;
        settings.DefaultWeight = model.DefaultWeight;
        settings.DefaultHeight = model.DefaultHeight;
        settings.DefaultLength = model.DefaultLength;
        settings.DefaultWidth = model.DefaultWidth;

        // The settings object is written for the same scope it was loaded from, so one store's
        // save does not touch another store's values.
        await _settingService.SaveSettingAsync(settings, storeScope);
        await _settingService.ClearCacheAsync();
    }
}
