// Stand-in for nopCommerce (written from the plug-in's calls): localization service over the LocaleStringResource table.
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using Nop.Core;
using Nop.Core.Domain.Localization;
using Nop.Data;

namespace Nop.Services.Localization;

/// <summary>
/// Reads resources of the working (or given) language; a missing resource yields its key.
/// </summary>
public partial class LocalizationService : ILocalizationService
{
    #region Fields

    private readonly IRepository<LocaleStringResource> _localeStringResourceRepository;
    private readonly IWorkContext _workContext;

    #endregion

    #region Ctor

    public LocalizationService(IRepository<LocaleStringResource> localeStringResourceRepository, IWorkContext workContext)
    {
        _localeStringResourceRepository = localeStringResourceRepository;
        _workContext = workContext;
    }

    #endregion

    #region Methods

    public virtual async Task<string> GetResourceAsync(string resourceKey)
    {
        var language = await _workContext.GetWorkingLanguageAsync();

        return await GetResourceAsync(resourceKey, language?.Id ?? 0);
    }

    public virtual async Task<string> GetResourceAsync(string resourceKey, int languageId, bool logIfNotFound = true, string defaultValue = "", bool returnEmptyIfNotFound = false)
    {
        var key = (resourceKey ?? string.Empty).Trim().ToLowerInvariant();
        var value = await _localeStringResourceRepository.Table
            .Where(resource => resource.LanguageId == languageId && resource.ResourceName.ToLower() == key)
            .Select(resource => resource.ResourceValue)
            .FirstOrDefaultAsync();

        if (value != null)
            return value;

        if (!string.IsNullOrEmpty(defaultValue))
            return defaultValue;

        return returnEmptyIfNotFound ? string.Empty : resourceKey;
    }

    public virtual async Task<string> GetLocalizedEnumAsync<TEnum>(TEnum enumValue, int? languageId = null) where TEnum : struct
    {
        languageId ??= (await _workContext.GetWorkingLanguageAsync())?.Id ?? 0;

        var result = await GetResourceAsync($"Enums.{typeof(TEnum)}.{enumValue}", languageId.Value, false, string.Empty, true);

        // no resource: the value's name split into words, e.g. "NotYetShipped" -> "Not yet shipped"
        return string.IsNullOrEmpty(result)
            ? Regex.Replace(enumValue.ToString(), "(?<=[a-z0-9])([A-Z])", match => " " + match.Value.ToLowerInvariant())
            : result;
    }

    public virtual Task<TPropType> GetLocalizedAsync<TEntity, TPropType>(TEntity entity, Expression<Func<TEntity, TPropType>> keySelector, int? languageId = null) where TEntity : BaseEntity
    {
        ArgumentNullException.ThrowIfNull(entity);

        // one value per property: the stand-in keeps no localized property rows
        return Task.FromResult(keySelector.Compile()(entity));
    }

    #endregion
}
