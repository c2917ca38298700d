// Stand-in for the shop host's languages and locale string resources.
using System.Linq.Expressions;
using Nop.Core;
using Nop.Core.Domain.Localization;
using Nop.Data;

namespace Nop.Services.Localization;

public interface ILanguageService
{
    Task<IList<Language>> GetAllLanguagesAsync(bool showHidden = false, int storeId = 0);
    Task<Language> GetLanguageByIdAsync(int languageId);
}

public interface ILocalizationService
{
    Task<string> GetResourceAsync(string resourceKey);
    Task<string> GetResourceAsync(string resourceKey, int languageId, bool logIfNotFound = true, string defaultValue = "", bool returnEmptyIfNotFound = false);
    Task AddOrUpdateLocaleResourceAsync(IDictionary<string, string> resources, int? languageId = null);
    Task DeleteLocaleResourcesAsync(string resourceNamePrefix, int? languageId = null);
    Task<TPropType> GetLocalizedAsync<TEntity, TPropType>(TEntity entity, Expression<Func<TEntity, TPropType>> keySelector, int? languageId = null,
        bool returnDefaultValue = true, bool ensureTwoPublishedLanguages = true) where TEntity : BaseEntity, ILocalizedEntity;
    Task<string> GetLocalizedSettingAsync<TSettings>(TSettings settings, Expression<Func<TSettings, string>> keySelector, int languageId, int storeId,
        bool returnDefaultValue = true, bool ensureTwoPublishedLanguages = true) where TSettings : Nop.Core.Configuration.ISettings, new();
    Task SaveLocalizedSettingAsync<TSettings>(TSettings settings, Expression<Func<TSettings, string>> keySelector, int languageId, string value)
        where TSettings : Nop.Core.Configuration.ISettings, new();
}

public interface ILocalizedEntityService
{
    Task SaveLocalizedValueAsync<T>(T entity, Expression<Func<T, string>> keySelector, string localeValue, int languageId) where T : BaseEntity, ILocalizedEntity;
}

/// <summary>
/// Texts of entity properties per language, kept as LocalizedProperty rows.
/// </summary>
public partial class LocalizedEntityService : ILocalizedEntityService
{
    private readonly IRepository<LocalizedProperty> _localizedPropertyRepository;

    public LocalizedEntityService(IRepository<LocalizedProperty> localizedPropertyRepository)
    {
        _localizedPropertyRepository = localizedPropertyRepository;
    }

    public virtual async Task SaveLocalizedValueAsync<T>(T entity, Expression<Func<T, string>> keySelector, string localeValue, int languageId) where T : BaseEntity, ILocalizedEntity
    {
        var key = ((MemberExpression)keySelector.Body).Member.Name;
        var group = entity.GetType().Name;
        var property = _localizedPropertyRepository.Table.FirstOrDefault(p =>
            p.EntityId == entity.Id && p.LocaleKeyGroup == group && p.LocaleKey == key && p.LanguageId == languageId);
        if (property != null)
        {
            // A blank text removes the translation.
            if (string.IsNullOrWhiteSpace(localeValue))
                await _localizedPropertyRepository.DeleteAsync(property);
            else
            {
                property.LocaleValue = localeValue;
                await _localizedPropertyRepository.UpdateAsync(property);
            }
        }
        else if (!string.IsNullOrWhiteSpace(localeValue))
            await _localizedPropertyRepository.InsertAsync(new LocalizedProperty
            {
                EntityId = entity.Id, LocaleKeyGroup = group, LocaleKey = key, LanguageId = languageId, LocaleValue = localeValue
            });
    }
}

public partial class LanguageService : ILanguageService
{
    private readonly IRepository<Language> _languageRepository;

    public LanguageService(IRepository<Language> languageRepository)
    {
        _languageRepository = languageRepository;
    }

    /// <summary>
    /// storeId is ignored here, so languages of every store are listed. The host keeps only the
    /// languages mapped to the store when storeId is above zero.
    /// </summary>
    public virtual Task<IList<Language>> GetAllLanguagesAsync(bool showHidden = false, int storeId = 0)
    {
        return _languageRepository.GetAllAsync(query =>
            query.Where(l => showHidden || l.Published).OrderBy(l => l.DisplayOrder).ThenBy(l => l.Id));
    }

    public virtual Task<Language> GetLanguageByIdAsync(int languageId) => _languageRepository.GetByIdAsync(languageId);
}

public partial class LocalizationService : ILocalizationService
{
    private readonly IRepository<LocaleStringResource> _lsrRepository;
    private readonly IRepository<LocalizedProperty> _localizedPropertyRepository;
    private readonly ILanguageService _languageService;
    private readonly IWorkContext _workContext;
    private readonly IRepository<Nop.Core.Domain.Configuration.Setting> _settingRepository;
    private readonly ILocalizedEntityService _localizedEntityService;

    public LocalizationService(IRepository<LocaleStringResource> lsrRepository, IRepository<LocalizedProperty> localizedPropertyRepository,
        ILanguageService languageService, IWorkContext workContext, IRepository<Nop.Core.Domain.Configuration.Setting> settingRepository,
        ILocalizedEntityService localizedEntityService)
    {
        _settingRepository = settingRepository;
        _localizedEntityService = localizedEntityService;
        _localizedPropertyRepository = localizedPropertyRepository;
        _lsrRepository = lsrRepository;
        _languageService = languageService;
        _workContext = workContext;
    }

    private LocaleStringResource? Find(string resourceName, int languageId) =>
        _lsrRepository.Table.FirstOrDefault(r => r.LanguageId == languageId &&
            string.Equals(r.ResourceName, resourceName, StringComparison.InvariantCultureIgnoreCase));

    public virtual async Task<string> GetResourceAsync(string resourceKey)
    {
        var language = await _workContext.GetWorkingLanguageAsync();
        return language == null ? resourceKey : await GetResourceAsync(resourceKey, language.Id);
    }

    public virtual Task<string> GetResourceAsync(string resourceKey, int languageId, bool logIfNotFound = true, string defaultValue = "", bool returnEmptyIfNotFound = false)
    {
        var resource = Find(resourceKey.Trim(), languageId);
        if (resource != null)
            return Task.FromResult(resource.ResourceValue);
        // This stub never logs a missing resource, whatever logIfNotFound says. The host logs a
        // warning for a missing resource when that flag is set.
        if (!string.IsNullOrEmpty(defaultValue))
            return Task.FromResult(defaultValue);
        // Without a text the key itself is shown, unless the caller asked for an empty string.
        return Task.FromResult(returnEmptyIfNotFound ? string.Empty : resourceKey);
    }

    public virtual async Task AddOrUpdateLocaleResourceAsync(IDictionary<string, string> resources, int? languageId = null)
    {
        var languageIds = languageId.HasValue
            ? new List<int> { languageId.Value }
            : (await _languageService.GetAllLanguagesAsync(true)).Select(l => l.Id).ToList();

        foreach (var id in languageIds)
        foreach (var (name, value) in resources)
        {
            var resource = Find(name, id);
            if (resource == null)
                await _lsrRepository.InsertAsync(new LocaleStringResource { LanguageId = id, ResourceName = name, ResourceValue = value });
            else
            {
                resource.ResourceValue = value;
                await _lsrRepository.UpdateAsync(resource);
            }
        }
    }

    /// <summary>
    /// The property's text in the language, else (when asked) the entity's own value.
    /// </summary>
    public virtual async Task<TPropType> GetLocalizedAsync<TEntity, TPropType>(TEntity entity, Expression<Func<TEntity, TPropType>> keySelector,
        int? languageId = null, bool returnDefaultValue = true, bool ensureTwoPublishedLanguages = true) where TEntity : BaseEntity, ILocalizedEntity
    {
        var id = languageId ?? (await _workContext.GetWorkingLanguageAsync())?.Id ?? 0;
        var key = ((MemberExpression)keySelector.Body).Member.Name;
        var group = entity.GetType().Name;
        var text = _localizedPropertyRepository.Table.FirstOrDefault(p =>
            p.EntityId == entity.Id && p.LocaleKeyGroup == group && p.LocaleKey == key && p.LanguageId == id)?.LocaleValue;
        // ensureTwoPublishedLanguages has no effect here, so a stored text is returned even when
        // only one language is published. The host then returns only the entity's own value.
        if (!string.IsNullOrEmpty(text))
            return CommonHelper.To<TPropType>(text);
        return returnDefaultValue ? keySelector.Compile()(entity) : default!;
    }

    private Nop.Core.Domain.Configuration.Setting? FindSetting<TSettings>(Expression<Func<TSettings, string>> keySelector, int storeId)
    {
        var key = $"{typeof(TSettings).Name}.{((MemberExpression)keySelector.Body).Member.Name}";
        return _settingRepository.Table.FirstOrDefault(s => s.StoreId == storeId && string.Equals(s.Name, key, StringComparison.InvariantCultureIgnoreCase));
    }

    /// <summary>
    /// A setting's text in the language (kept against the setting row of the store), else its own value.
    /// </summary>
    public virtual async Task<string> GetLocalizedSettingAsync<TSettings>(TSettings settings, Expression<Func<TSettings, string>> keySelector, int languageId, int storeId,
        bool returnDefaultValue = true, bool ensureTwoPublishedLanguages = true) where TSettings : Nop.Core.Configuration.ISettings, new()
    {
        // Only the setting row of exactly this store is looked up, so a text saved by
        // SaveLocalizedSettingAsync under store 0 is found only when storeId is 0. When no row
        // exists the host falls back to the shared setting and returns null, not the settings' own
        // value.
        var setting = FindSetting(keySelector, storeId);
        if (setting != null)
            return await GetLocalizedAsync(setting, x => x.Value, languageId, returnDefaultValue, ensureTwoPublishedLanguages);
        return returnDefaultValue ? keySelector.Compile()(settings) : string.Empty;
    }

    /// <summary>
    /// Saves a setting's text in the language, shared by all stores.
    /// </summary>
    public virtual async Task SaveLocalizedSettingAsync<TSettings>(TSettings settings, Expression<Func<TSettings, string>> keySelector, int languageId, string value)
        where TSettings : Nop.Core.Configuration.ISettings, new()
    {
        var setting = FindSetting(keySelector, 0);
        // A missing setting row is created here from the settings' current value. The host saves
        // nothing when the row does not exist.
        if (setting == null)
        {
            setting = new Nop.Core.Domain.Configuration.Setting
            {
                Name = $"{typeof(TSettings).Name}.{((MemberExpression)keySelector.Body).Member.Name}", Value = keySelector.Compile()(settings) ?? string.Empty
            };
            await _settingRepository.InsertAsync(setting);
        }
        await _localizedEntityService.SaveLocalizedValueAsync(setting, x => x.Value, value, languageId);
    }

    public virtual async Task DeleteLocaleResourcesAsync(string resourceNamePrefix, int? languageId = null)
    {
        var resources = _lsrRepository.Table.Where(r => (!languageId.HasValue || r.LanguageId == languageId) &&
            r.ResourceName.StartsWith(resourceNamePrefix, StringComparison.InvariantCultureIgnoreCase)).ToList();
        foreach (var resource in resources)
            await _lsrRepository.DeleteAsync(resource);
    }
}
