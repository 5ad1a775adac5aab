// Stand-in for nopCommerce (written from the plug-in's calls): settings service contract.
using System.Linq.Expressions;
using Nop.Core.Configuration;
using Nop.Core.Domain.Configuration;

namespace Nop.Services.Configuration;

/// <summary>
/// Settings stored as key/value rows; a settings class's key is "{class}.{property}" in lower case.
/// </summary>
public partial interface ISettingService
{
    Task<Setting> GetSettingAsync(string key);

    Task<T> GetSettingByKeyAsync<T>(string key, T defaultValue = default);

    Task SetSettingAsync<T>(string key, T value);

    Task DeleteSettingAsync(Setting setting);

    Task DeleteSettingAsync<T>() where T : ISettings, new();

    Task<T> LoadSettingAsync<T>(int storeId = 0) where T : ISettings, new();

    Task<ISettings> LoadSettingAsync(Type type, int storeId = 0);

    Task SaveSettingAsync<T>(T settings) where T : ISettings, new();

    Task SaveSettingAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector) where T : ISettings, new();

    Task<bool> SettingExistsAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector) where T : ISettings, new();

    Task ClearCacheAsync();
}
