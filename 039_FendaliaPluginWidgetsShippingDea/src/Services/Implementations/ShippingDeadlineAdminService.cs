/*
 * Loads and saves the admin configuration for shipping cutoffs: a default deadline held in
 * store-overridable settings, and per-warehouse deadlines held as generic attributes on each
 * warehouse under the key for the active store scope. Preparing reads the scope chosen in admin,
 * fills the default and, for a store scope, whether it is overridden, then lists every warehouse
 * with its effective deadline. Saving writes the default, writes or clears each posted warehouse's
 * attribute, clears the settings cache and shows a saved notification. Store scopes use their own
 * key and fall back to the global key, while scope 0 uses only the global key.
 */
using Fendalia.Plugin.Widgets.ShippingDeadline.Infrastructure.Settings;
using Fendalia.Plugin.Widgets.ShippingDeadline.Presentation.Models;
using Fendalia.Plugin.Widgets.ShippingDeadline.Services.Helpers;
using Fendalia.Plugin.Widgets.ShippingDeadline.Services.Interfaces;
using Microsoft.AspNetCore.Http;
using Nop.Core;
using Nop.Core.Domain.Shipping;
using Nop.Data;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Messages;
using System.Linq.Expressions;

namespace Fendalia.Plugin.Widgets.ShippingDeadline.Services.Implementations;

public class ShippingDeadlineAdminService : IShippingDeadlineAdminService
{
    private readonly ISettingService _settingService;
    private readonly IStoreContext _storeContext;
    private readonly IRepository<Warehouse> _warehouseRepository;
    private readonly IGenericAttributeService _genericAttributeService;
    private readonly INotificationService _notificationService;
    private readonly ILocalizationService _localizationService;
    private readonly IHttpContextAccessor _httpContextAccessor;

    public ShippingDeadlineAdminService(
        ISettingService settingService,
        IStoreContext storeContext,
        IRepository<Warehouse> warehouseRepository,
        IGenericAttributeService genericAttributeService,
        INotificationService notificationService,
        ILocalizationService localizationService,
        IHttpContextAccessor httpContextAccessor)
    {
        _settingService = settingService;
        _storeContext = storeContext;
        _warehouseRepository = warehouseRepository;
        _genericAttributeService = genericAttributeService;
        _notificationService = notificationService;
        _localizationService = localizationService;
        _httpContextAccessor = httpContextAccessor;
    }

    public async Task<ConfigurationModel> PrepareConfigurationModelAsync()
    {
        // Scope 0 means all stores and a positive value is a store Id; the scope picks both the
        // settings layer and the warehouse attribute key.
        var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
        var settings = await _settingService.LoadSettingAsync<ShippingDeadlineSettings>(storeScope);
        var warehouses = (await _warehouseRepository.GetAllAsync(query => query)).ToList();

        var storeKey = WarehouseKeyHelper.GetWarehouseDeadlineKey(storeScope);
        var globalKey = WarehouseKeyHelper.GetWarehouseDeadlineKey(0);

        var model = new ConfigurationModel
        {
            DefaultDeadline = settings.DefaultDeadline,
            ActiveStoreScopeConfiguration = storeScope
        };

        // Only a store scope has an override flag, so in global scope this property is not set
        // here.
        if (storeScope > 0)
            model.DefaultDeadline_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.DefaultDeadline, storeScope);

        // Each warehouse shows its store value if one is set, otherwise the global value,
        // otherwise blank, so an unset warehouse keeps using the default cutoff.
        foreach (var wh in warehouses)
        {
            var storeDeadline = await _genericAttributeService.GetAttributeAsync<string>(wh, storeKey);
            // The override flag reflects only a value stored under this store's own key, not one
            // inherited from the global key.
            var hasStoreOverride = storeScope > 0 && !string.IsNullOrWhiteSpace(storeDeadline);
            var effectiveDeadline = storeDeadline;
            // In global scope the store key already is the global key, so a second lookup is only
            // needed for a store scope.
            if (string.IsNullOrWhiteSpace(effectiveDeadline) && storeScope > 0)
                effectiveDeadline = await _genericAttributeService.GetAttributeAsync<string>(wh, globalKey);

            model.Warehouses.Add(new WarehouseDeadlineModel
            {
                WarehouseId = wh.Id,
                WarehouseName = wh.Name,
                AddressId = wh.AddressId,
                Deadline = string.IsNullOrWhiteSpace(effectiveDeadline) ? string.Empty : effectiveDeadline,
                Deadline_OverrideForStore = hasStoreOverride
            });
        }

        return model;
    }

    public async Task SaveSettingsAsync(ConfigurationModel model)
    {
        var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();

        var settings = await _settingService.LoadSettingAsync<ShippingDeadlineSettings>(storeScope);

        settings.DefaultDeadline = model.DefaultDeadline;
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.DefaultDeadline, model.DefaultDeadline_OverrideForStore, storeScope, false);

        var warehouseDeadlineKey = WarehouseKeyHelper.GetWarehouseDeadlineKey(storeScope);
        foreach (var warehouse in model.Warehouses)
        {
            var warehouseEntity = await _warehouseRepository.GetByIdAsync(warehouse.WarehouseId, useShortTermCache: false);
            // A warehouse that no longer exists is skipped rather than failing the whole save.
            if (warehouseEntity is null)
                continue;

            // In a store scope, an unticked override or a blank deadline saves null under the
            // store key, so the warehouse falls back to the global value again.
            if (storeScope > 0)
            {
                if (warehouse.Deadline_OverrideForStore && !string.IsNullOrWhiteSpace(warehouse.Deadline))
                    await _genericAttributeService.SaveAttributeAsync(warehouseEntity, warehouseDeadlineKey, warehouse.Deadline);
                else
                    await _genericAttributeService.SaveAttributeAsync<string>(warehouseEntity, warehouseDeadlineKey, null);
            }
            else
            {
                // Global scope writes the posted deadline as given, including a blank value.
                await _genericAttributeService.SaveAttributeAsync(warehouseEntity, warehouseDeadlineKey, warehouse.Deadline);
            }
        }

        // The default was saved with cache clearing turned off above, so the cache is cleared once
        // here after all writes.
        await _settingService.ClearCacheAsync();

        _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Admin.Plugins.Saved"));
    }
}
