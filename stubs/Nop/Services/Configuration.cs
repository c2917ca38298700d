// Stand-in for the shop host's settings service: each property of a settings class is a row
// "{Class}.{Property}" per store; store 0 holds the value shared by all stores.
using System.Linq.Expressions;
using System.Reflection;
using Nop.Core;
using Nop.Core.Configuration;
using Nop.Core.Domain.Configuration;
using Nop.Data;

namespace Nop.Services.Configuration;

public interface ISettingService
{
    Task<T> LoadSettingAsync<T>(int storeId = 0) where T : ISettings, new();
    Task SaveSettingAsync<T>(T settings, int storeId = 0) where T : ISettings, new();
    Task SaveSettingAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, int storeId = 0, bool clearCache = true) where T : ISettings, new();
    Task SaveSettingOverridablePerStoreAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, bool overrideForStore, int storeId = 0, bool clearCache = true) where T : ISettings, new();
    Task DeleteSettingAsync<T>() where T : ISettings, new();
    Task DeleteSettingAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, int storeId = 0) where T : ISettings, new();
    Task<bool> SettingExistsAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, int storeId = 0) where T : ISettings, new();
    Task ClearCacheAsync();
    Task<T> GetSettingByKeyAsync<T>(string key, T defaultValue = default!, int storeId = 0, bool loadSharedValueIfNotFound = false);
    T GetSettingByKey<T>(string key, T defaultValue = default!, int storeId = 0, bool loadSharedValueIfNotFound = false);
}

public partial class SettingService : ISettingService
{
    private readonly IRepository<Setting> _settingRepository;

    public SettingService(IRepository<Setting> settingRepository)
    {
        _settingRepository = settingRepository;
    }

    protected virtual Setting? FindSetting(string key, int storeId) =>
        _settingRepository.Table.FirstOrDefault(s => s.StoreId == storeId && string.Equals(s.Name, key, StringComparison.InvariantCultureIgnoreCase));

    protected virtual async Task SetSettingAsync(string key, object? value, int storeId)
    {
        var valueStr = CommonHelper.ConvertToString(value) ?? string.Empty;
        var setting = FindSetting(key, storeId);
        if (setting == null)
            await _settingRepository.InsertAsync(new Setting { Name = key, Value = valueStr, StoreId = storeId });
        else
        {
            setting.Value = valueStr;
            await _settingRepository.UpdateAsync(setting);
        }
    }

    private static IEnumerable<PropertyInfo> SettingProperties(Type type) =>
        type.GetProperties().Where(p => p.CanRead && p.CanWrite);

    private static string GetSettingKey<T, TPropType>(Expression<Func<T, TPropType>> keySelector)
    {
        if (keySelector.Body is not MemberExpression { Member: PropertyInfo property })
            throw new ArgumentException($"Expression '{keySelector}' does not refer to a property.");
        return $"{typeof(T).Name}.{property.Name}";
    }

    public virtual Task<T> LoadSettingAsync<T>(int storeId = 0) where T : ISettings, new()
    {
        var settings = new T();
        foreach (var property in SettingProperties(typeof(T)))
        {
            var key = $"{typeof(T).Name}.{property.Name}";
            // A store value wins; without one the value shared by all stores applies.
            var setting = (storeId > 0 ? FindSetting(key, storeId) : null) ?? FindSetting(key, 0);
            if (setting == null)
                continue;
            // A stored value that the type converter rejects throws here, while the host skips
            // such a property and keeps its default.
            property.SetValue(settings, CommonHelper.To(setting.Value, property.PropertyType));
        }
        return Task.FromResult(settings);
    }

    public virtual async Task SaveSettingAsync<T>(T settings, int storeId = 0) where T : ISettings, new()
    {
        foreach (var property in SettingProperties(typeof(T)))
            await SetSettingAsync($"{typeof(T).Name}.{property.Name}", property.GetValue(settings), storeId);
    }

    public virtual async Task SaveSettingAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, int storeId = 0, bool clearCache = true) where T : ISettings, new()
    {
        await SetSettingAsync(GetSettingKey(keySelector), keySelector.Compile()(settings), storeId);
    }

    public virtual async Task SaveSettingOverridablePerStoreAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, bool overrideForStore, int storeId = 0, bool clearCache = true) where T : ISettings, new()
    {
        if (overrideForStore || storeId == 0)
            await SaveSettingAsync(settings, keySelector, storeId, clearCache);
        else if (storeId > 0)
            await DeleteSettingAsync(settings, keySelector, storeId);
    }

    /// <summary>
    /// Every row whose name starts with the class name and a dot is deleted here; the host deletes
    /// only rows whose names match a property of the class.
    /// </summary>
    public virtual async Task DeleteSettingAsync<T>() where T : ISettings, new()
    {
        var prefix = typeof(T).Name + ".";
        foreach (var setting in _settingRepository.Table.Where(s => s.Name.StartsWith(prefix, StringComparison.InvariantCultureIgnoreCase)).ToList())
            await _settingRepository.DeleteAsync(setting);
    }

    public virtual async Task DeleteSettingAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, int storeId = 0) where T : ISettings, new()
    {
        var setting = FindSetting(GetSettingKey(keySelector), storeId);
        if (setting != null)
            await _settingRepository.DeleteAsync(setting);
    }

    public virtual Task<bool> SettingExistsAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, int storeId = 0) where T : ISettings, new()
    {
        return Task.FromResult(FindSetting(GetSettingKey(keySelector), storeId) != null);
    }

    /// <summary>
    /// Does nothing here, and the clearCache arguments elsewhere are ignored; the host keeps
    /// settings in a cache that this call clears.
    /// </summary>
    public virtual Task ClearCacheAsync() => Task.CompletedTask;

    /// <summary>
    /// One row's value: the store's, else (when asked) the shared one, else the default.
    /// </summary>
    public virtual T GetSettingByKey<T>(string key, T defaultValue = default!, int storeId = 0, bool loadSharedValueIfNotFound = false)
    {
        var setting = FindSetting(key, storeId) ?? (loadSharedValueIfNotFound && storeId > 0 ? FindSetting(key, 0) : null);
        return setting == null ? defaultValue : (T)CommonHelper.To(setting.Value, typeof(T));
    }

    public virtual Task<T> GetSettingByKeyAsync<T>(string key, T defaultValue = default!, int storeId = 0, bool loadSharedValueIfNotFound = false) =>
        Task.FromResult(GetSettingByKey(key, defaultValue, storeId, loadSharedValueIfNotFound));
}
