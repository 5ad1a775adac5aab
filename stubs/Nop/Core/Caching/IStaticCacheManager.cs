// Stand-in for nopCommerce (written from the plug-in's calls): static cache.
namespace Nop.Core.Caching;

/// <summary>
/// Cache kept for the life of the application.
/// </summary>
public partial interface IStaticCacheManager
{
    /// <summary>
    /// Removes the value cached under the key.
    /// </summary>
    Task RemoveAsync(CacheKey key);
}
