// Stand-in for the shop host's search-engine-friendly names (slugs).
using System.Globalization;
using System.Text;
using Nop.Core;
using Nop.Core.Domain.Seo;
using Nop.Data;

namespace Nop.Services.Seo;

public interface IUrlRecordService
{
    Task<string> GetSeNameAsync<T>(T entity, int? languageId = null, bool returnDefaultValue = true, bool ensureTwoPublishedLanguages = true) where T : BaseEntity, ISlugSupported;
    Task<string> GetSeNameAsync(string name, bool convertNonWesternChars = false, bool allowUnicodeCharsInUrls = false);
    Task<string> GetActiveSlugAsync(int entityId, string entityName, int languageId = 0);
    Task SaveSlugAsync<T>(T entity, string slug, int languageId = 0) where T : BaseEntity, ISlugSupported;
    Task DeleteUrlRecordsAsync(IList<UrlRecord> urlRecords);
    Task<string> ValidateSeNameAsync<T>(T entity, string seName, string name, bool ensureNotEmpty) where T : BaseEntity, ISlugSupported;
}

public partial class UrlRecordService : IUrlRecordService
{
    private readonly IRepository<UrlRecord> _urlRecordRepository;

    public UrlRecordService(IRepository<UrlRecord> urlRecordRepository)
    {
        _urlRecordRepository = urlRecordRepository;
    }

    /// <summary>
    /// The entity's active slug (its language's, else the one for all languages); empty when none.
    /// </summary>
    public virtual Task<string> GetSeNameAsync<T>(T entity, int? languageId = null, bool returnDefaultValue = true, bool ensureTwoPublishedLanguages = true) where T : BaseEntity, ISlugSupported
    {
        // With languageId null the lookup goes straight to the all-languages slug, and
        // ensureTwoPublishedLanguages is ignored; nopCommerce takes the working language when none
        // is given.
        var records = _urlRecordRepository.Table
            .Where(u => u.IsActive && u.EntityId == entity.Id && u.EntityName == typeof(T).Name).ToList();
        var slug = records.FirstOrDefault(u => languageId.HasValue && u.LanguageId == languageId)?.Slug
                   ?? (returnDefaultValue ? records.FirstOrDefault(u => u.LanguageId == 0)?.Slug : null);
        return Task.FromResult(slug ?? string.Empty);
    }

    public virtual Task<string> GetActiveSlugAsync(int entityId, string entityName, int languageId = 0) =>
        Task.FromResult(_urlRecordRepository.Table.FirstOrDefault(u => u.IsActive && u.EntityId == entityId && u.EntityName == entityName && u.LanguageId == languageId)?.Slug ?? string.Empty);

    /// <summary>
    /// Makes the slug the entity's active one for the language: an earlier record of it is
    /// activated again, the entity's other active record is deactivated.
    /// </summary>
    public virtual async Task SaveSlugAsync<T>(T entity, string slug, int languageId = 0) where T : BaseEntity, ISlugSupported
    {
        var entityName = entity.GetType().Name;
        var records = _urlRecordRepository.Table.Where(u => u.EntityId == entity.Id && u.EntityName == entityName && u.LanguageId == languageId).ToList();
        foreach (var active in records.Where(u => u.IsActive && !string.Equals(u.Slug, slug, StringComparison.InvariantCultureIgnoreCase)))
        {
            active.IsActive = false;
            await _urlRecordRepository.UpdateAsync(active);
        }
        if (string.IsNullOrWhiteSpace(slug))
            return;
        var record = records.FirstOrDefault(u => string.Equals(u.Slug, slug, StringComparison.InvariantCultureIgnoreCase));
        if (record == null)
            await _urlRecordRepository.InsertAsync(new UrlRecord { EntityId = entity.Id, EntityName = entityName, Slug = slug, IsActive = true, LanguageId = languageId });
        else if (!record.IsActive)
        {
            record.IsActive = true;
            await _urlRecordRepository.UpdateAsync(record);
        }
    }

    public virtual Task DeleteUrlRecordsAsync(IList<UrlRecord> urlRecords) => _urlRecordRepository.DeleteAsync(urlRecords);

    /// <summary>
    /// Makes a slug of a name: lower case, spaces to dashes, only letters, digits, '-' and '_'.
    /// </summary>
    public virtual Task<string> GetSeNameAsync(string name, bool convertNonWesternChars = false, bool allowUnicodeCharsInUrls = false)
    {
        var text = (name ?? string.Empty).Trim().ToLowerInvariant();
        // Only diacritics are stripped here; nopCommerce maps non-Western characters through its
        // own conversion table instead.
        if (convertNonWesternChars)
            text = new string(text.Normalize(NormalizationForm.FormD)
                .Where(c => CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark).ToArray());
        var slug = new StringBuilder();
        foreach (var c in text)
        {
            if (c is >= 'a' and <= 'z' or >= '0' and <= '9' or '-' or '_' || (allowUnicodeCharsInUrls && char.IsLetterOrDigit(c)))
                slug.Append(c);
            else if (char.IsWhiteSpace(c))
                slug.Append('-');
        }
        var result = slug.ToString();
        while (result.Contains("--"))
            result = result.Replace("--", "-");
        return Task.FromResult(result);
    }

    /// <summary>
    /// The slug made from seName (else name, else the entity's id when ensureNotEmpty), with "-2",
    /// "-3", ... appended while another entity holds it.
    /// </summary>
    public virtual async Task<string> ValidateSeNameAsync<T>(T entity, string seName, string name, bool ensureNotEmpty) where T : BaseEntity, ISlugSupported
    {
        // Non-Western characters are always converted and Unicode is never kept, and no reserved
        // slug or length limit is checked; nopCommerce takes these choices from its SEO settings.
        seName = await GetSeNameAsync(string.IsNullOrWhiteSpace(seName) ? name : seName, true);
        if (string.IsNullOrEmpty(seName) && ensureNotEmpty)
            seName = entity.Id.ToString();
        var candidate = seName;
        for (var i = 2; _urlRecordRepository.Table.Any(u => u.Slug == candidate && !(u.EntityId == entity.Id && u.EntityName == typeof(T).Name)); i++)
            candidate = $"{seName}-{i}";
        return candidate;
    }
}
