// Stand-in for nopCommerce (written from the plug-in's calls): settings cache keys.
using Nop.Core.Caching;

namespace Nop.Services.Configuration;

/// <summary>
/// Cache keys of the settings service.
/// </summary>
public static partial class NopSettingsDefaults
{
    public static CacheKey SettingsAllAsDictionaryCacheKey => new("Nop.setting.all.dictionary.");
}
