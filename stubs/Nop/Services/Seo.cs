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
    Task<string> GetSeNameAsync(string name, bool convertNonWesternChars, bool allowUnicodeCharsInUrls);
    Task SaveSlugAsync<T>(T entity, string slug, int languageId = 0) where T : BaseEntity, ISlugSupported;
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
        var records = _urlRecordRepository.Table
            .Where(u => u.IsActive && u.EntityId == entity.Id && u.EntityName == typeof(T).Name).ToList();
        var slug = records.FirstOrDefault(u => languageId.HasValue && u.LanguageId == languageId)?.Slug
                   ?? (returnDefaultValue ? records.FirstOrDefault(u => u.LanguageId == 0)?.Slug : null);
        return Task.FromResult(slug ?? string.Empty);
    }

    /// <summary>
    /// Makes a slug of a name: lower case, spaces to dashes, only letters, digits, '-' and '_'.
    /// </summary>
    public virtual Task<string> GetSeNameAsync(string name, bool convertNonWesternChars, bool allowUnicodeCharsInUrls)
    {
        var text = (name ?? string.Empty).Trim().ToLowerInvariant();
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
    /// Makes the slug the entity's active one in the language (0: all languages); its other slugs
    /// stay, inactive.
    /// </summary>
    public virtual async Task SaveSlugAsync<T>(T entity, string slug, int languageId = 0) where T : BaseEntity, ISlugSupported
    {
        var entityName = typeof(T).Name;
        var records = _urlRecordRepository.Table.Where(u => u.EntityId == entity.Id && u.EntityName == entityName && u.LanguageId == languageId).ToList();
        foreach (var record in records.Where(u => u.IsActive && u.Slug != slug))
        {
            record.IsActive = false;
            await _urlRecordRepository.UpdateAsync(record);
        }
        var same = records.FirstOrDefault(u => u.Slug == slug);
        if (same == null)
            await _urlRecordRepository.InsertAsync(new UrlRecord { EntityId = entity.Id, EntityName = entityName, Slug = slug, IsActive = true, LanguageId = languageId });
        else if (!same.IsActive)
        {
            same.IsActive = true;
            await _urlRecordRepository.UpdateAsync(same);
        }
    }
}
