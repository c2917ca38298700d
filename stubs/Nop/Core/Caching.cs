// Stand-in for the shop host's cache keys: the data stand-in keeps no cache, so keys only name.
namespace Nop.Core.Caching;

public partial class CacheKey
{
    public CacheKey(string key)
    {
        Key = key;
    }

    public string Key { get; protected set; }
}

public partial interface ICacheKeyService
{
}

/// <summary>
/// The host's cache; the data stand-in caches nothing, so it is only handed on.
/// </summary>
public partial interface IStaticCacheManager
{
}

public partial class MemoryCacheManager : IStaticCacheManager
{
}
