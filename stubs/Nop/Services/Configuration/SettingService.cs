// Stand-in for nopCommerce (written from the plug-in's calls): settings service over the Setting table.
using System.ComponentModel;
using System.Globalization;
using System.Linq.Expressions;
using System.Reflection;
using Nop.Core.Configuration;
using Nop.Core.Domain.Configuration;
using Nop.Data;

namespace Nop.Services.Configuration;

/// <summary>
/// Settings as rows {Name, Value, StoreId}; a store-specific row wins over the shared one (StoreId 0).
/// </summary>
public partial class SettingService : ISettingService
{
    #region Fields

    private readonly IRepository<Setting> _settingRepository;

    #endregion

    #region Ctor

    public SettingService(IRepository<Setting> settingRepository)
    {
        _settingRepository = settingRepository;
    }

    #endregion

    #region Utilities

    private static string GetKey(Type settingsType, string propertyName) => $"{settingsType.Name}.{propertyName}".Trim().ToLowerInvariant();

    private static string GetKey<T, TPropType>(Expression<Func<T, TPropType>> keySelector) =>
        keySelector.Body is MemberExpression { Member: PropertyInfo property }
            ? GetKey(typeof(T), property.Name)
            : throw new ArgumentException($"Expression '{keySelector}' does not refer to a property.");

    private static IEnumerable<PropertyInfo> GetSettingProperties(Type type) =>
        type.GetProperties().Where(property => property.CanRead && property.CanWrite && property.GetIndexParameters().Length == 0);

    internal static string ToText(object value, Type type)
    {
        if (value == null)
            return null;

        if (value is IEnumerable<string> list)
            return string.Join(",", list);

        return TypeDescriptor.GetConverter(type).ConvertToInvariantString(value);
    }

    internal static object FromText(string text, Type type)
    {
        if (type == typeof(List<string>))
            return (text ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();

        if (text == null)
            return null;

        var converter = TypeDescriptor.GetConverter(type);
        return converter.CanConvertFrom(typeof(string)) ? converter.ConvertFromInvariantString(text) : null;
    }

    /// <summary>
    /// Only shared rows (StoreId 0) are matched, so GetSettingAsync, GetSettingByKeyAsync,
    /// SetSettingAsync and SettingExistsAsync never see or write store-specific values.
    /// nopCommerce's versions of these take a store id and can fall back to the shared value.
    /// </summary>
    private async Task<Setting> FindAsync(string key)
    {
        key = key.Trim().ToLowerInvariant();

        return await _settingRepository.Table.Where(setting => setting.Name == key && setting.StoreId == 0).FirstOrDefaultAsync();
    }

    #endregion

    #region Methods

    public virtual async Task<Setting> GetSettingAsync(string key)
    {
        return string.IsNullOrEmpty(key) ? null : await FindAsync(key);
    }

    public virtual async Task<T> GetSettingByKeyAsync<T>(string key, T defaultValue = default)
    {
        var setting = await GetSettingAsync(key);

        return setting == null ? defaultValue : (T)FromText(setting.Value, typeof(T));
    }

    public virtual async Task SetSettingAsync<T>(string key, T value)
    {
        ArgumentException.ThrowIfNullOrEmpty(key);

        var text = ToText(value, typeof(T)) ?? string.Empty;
        var setting = await FindAsync(key);
        if (setting != null)
        {
            setting.Value = text;
            await _settingRepository.UpdateAsync(setting);
        }
        else
            await _settingRepository.InsertAsync(new Setting { Name = key.Trim().ToLowerInvariant(), Value = text });
    }

    public virtual async Task DeleteSettingAsync(Setting setting)
    {
        ArgumentNullException.ThrowIfNull(setting);

        await _settingRepository.DeleteAsync(setting);
    }

    public virtual async Task DeleteSettingAsync<T>() where T : ISettings, new()
    {
        var keys = GetSettingProperties(typeof(T)).Select(property => GetKey(typeof(T), property.Name)).ToArray();

        await _settingRepository.DeleteAsync(setting => keys.Contains(setting.Name));
    }

    public virtual async Task<T> LoadSettingAsync<T>(int storeId = 0) where T : ISettings, new()
    {
        return (T)await LoadSettingAsync(typeof(T), storeId);
    }

    public virtual async Task<ISettings> LoadSettingAsync(Type type, int storeId = 0)
    {
        var settings = (ISettings)Activator.CreateInstance(type);
        var prefix = type.Name.ToLowerInvariant() + ".";
        var rows = (await _settingRepository.Table.Where(setting => setting.Name.StartsWith(prefix) && (setting.StoreId == storeId || setting.StoreId == 0)).ToListAsync())
            .OrderBy(setting => setting.StoreId == storeId ? 0 : 1)
            .GroupBy(setting => setting.Name)
            .ToDictionary(group => group.Key, group => group.First().Value);

        foreach (var property in GetSettingProperties(type))
        {
            if (!rows.TryGetValue(GetKey(type, property.Name), out var text))
                continue;

            try
            {
                var value = FromText(text, property.PropertyType);
                if (value != null || !property.PropertyType.IsValueType)
                    property.SetValue(settings, value);
            }
            catch (Exception)
            {
                // a stored value that no longer fits the property keeps the class default
            }
        }

        return settings;
    }

    /// <summary>
    /// Every property goes to the shared row (StoreId 0), whereas nopCommerce's overload takes a
    /// store id and can save store-specific values.
    /// </summary>
    public virtual async Task SaveSettingAsync<T>(T settings) where T : ISettings, new()
    {
        foreach (var property in GetSettingProperties(typeof(T)))
            await SetSettingAsync(GetKey(typeof(T), property.Name), ToText(property.GetValue(settings), property.PropertyType));
    }

    public virtual async Task SaveSettingAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector) where T : ISettings, new()
    {
        await SetSettingAsync(GetKey(keySelector), ToText(keySelector.Compile()(settings), typeof(TPropType)));
    }

    public virtual async Task<bool> SettingExistsAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector) where T : ISettings, new()
    {
        return await FindAsync(GetKey(keySelector)) != null;
    }

    public virtual Task ClearCacheAsync()
    {
        // nothing is cached: every read goes to the table
        return Task.CompletedTask;
    }

    #endregion
}
