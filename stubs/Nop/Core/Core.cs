// Stand-in for the shop host's core API (Nop.Core): the members the parts call.
using Microsoft.AspNetCore.Http;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Stores;

namespace Nop.Core;

public abstract partial class BaseEntity
{
    public int Id { get; set; }
}

public interface IPagedList<T> : IList<T>
{
    int PageIndex { get; }
    int PageSize { get; }
    int TotalCount { get; }
    int TotalPages { get; }
}

public class PagedList<T> : List<T>, IPagedList<T>
{
    /// <summary>
    /// Takes the page out of the whole source; with totalCount given, the source is the page already.
    /// </summary>
    public PagedList(IList<T> source, int pageIndex, int pageSize, int? totalCount = null)
    {
        pageSize = Math.Max(pageSize, 1);
        TotalCount = totalCount ?? source.Count;
        TotalPages = (int)((TotalCount + (long)pageSize - 1) / pageSize);
        PageIndex = pageIndex;
        PageSize = pageSize;
        AddRange(totalCount != null ? source : source.Skip(pageIndex * pageSize).Take(pageSize));
    }

    public int PageIndex { get; }
    public int PageSize { get; }
    public int TotalCount { get; }
    public int TotalPages { get; }
}

public interface IWebHelper
{
    string GetStoreLocation(bool? useSsl = null);
    string GetThisPageUrl(bool includeQueryString, bool? useSsl = null, bool lowercaseUrl = false);
}

public interface IStoreContext
{
    Task<Store> GetCurrentStoreAsync();
    Store GetCurrentStore();
    Task<int> GetActiveStoreScopeConfigurationAsync();
}

public interface IWorkContext
{
    Task<Customer> GetCurrentCustomerAsync();
    Task<Language> GetWorkingLanguageAsync();
    Task SetWorkingLanguageAsync(Language language);
    Task<Nop.Core.Domain.Directory.Currency> GetWorkingCurrencyAsync();
    Task SetWorkingCurrencyAsync(Nop.Core.Domain.Directory.Currency currency);
}

public class WebHelper : IWebHelper
{
    private readonly IHttpContextAccessor _httpContextAccessor;

    public WebHelper(IHttpContextAccessor httpContextAccessor)
    {
        _httpContextAccessor = httpContextAccessor;
    }

    public virtual string GetStoreLocation(bool? useSsl = null)
    {
        var request = _httpContextAccessor.HttpContext?.Request;
        if (request == null)
            return "/";
        var scheme = useSsl == true ? "https" : request.Scheme;
        return $"{scheme}://{request.Host}{request.PathBase}/";
    }

    public virtual string GetThisPageUrl(bool includeQueryString, bool? useSsl = null, bool lowercaseUrl = false)
    {
        var request = _httpContextAccessor.HttpContext?.Request;
        if (request == null)
            return string.Empty;
        var url = GetStoreLocation(useSsl).TrimEnd('/') + request.Path + (includeQueryString ? request.QueryString.Value : string.Empty);
        return lowercaseUrl ? url.ToLowerInvariant() : url;
    }
}

/// <summary>
/// An error the host raises for a broken rule.
/// </summary>
public partial class NopException : Exception
{
    public NopException(string message) : base(message)
    {
    }

    public NopException(string message, Exception innerException) : base(message, innerException)
    {
    }
}

public static partial class MimeTypes
{
    public const string ApplicationPdf = "application/pdf";
}

public static partial class CollectionExtensions
{
    public static void AddRange<T>(this IList<T> list, IEnumerable<T> items)
    {
        foreach (var item in items)
            list.Add(item);
    }
}
