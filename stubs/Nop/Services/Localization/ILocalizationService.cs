// Stand-in for nopCommerce (written from the plug-in's calls): localization service contract.
using System.Linq.Expressions;
using Nop.Core;

namespace Nop.Services.Localization;

/// <summary>
/// Locale string resources of a language, localized enum names and localized entity values.
/// </summary>
public partial interface ILocalizationService
{
    Task<string> GetResourceAsync(string resourceKey);

    Task<string> GetResourceAsync(string resourceKey, int languageId, bool logIfNotFound = true, string defaultValue = "", bool returnEmptyIfNotFound = false);

    Task<string> GetLocalizedEnumAsync<TEnum>(TEnum enumValue, int? languageId = null) where TEnum : struct;

    Task<TPropType> GetLocalizedAsync<TEntity, TPropType>(TEntity entity, Expression<Func<TEntity, TPropType>> keySelector, int? languageId = null) where TEntity : BaseEntity;
}
