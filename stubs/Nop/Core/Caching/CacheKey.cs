// Stand-in for nopCommerce (written from the plug-in's calls): cache key.
namespace Nop.Core.Caching;

/// <summary>
/// A key of the static cache.
/// </summary>
public partial class CacheKey
{
    public CacheKey(string key)
    {
    }
}
