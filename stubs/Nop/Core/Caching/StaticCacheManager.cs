// Stand-in for nopCommerce (written from the plug-in's calls): static cache.
namespace Nop.Core.Caching;

/// <summary>
/// Static cache of this host: its services read the database on every call and cache nothing, so there is nothing to remove.
/// </summary>
public partial class StaticCacheManager : IStaticCacheManager
{
    public Task RemoveAsync(CacheKey key)
    {
        return Task.CompletedTask;
    }
}
