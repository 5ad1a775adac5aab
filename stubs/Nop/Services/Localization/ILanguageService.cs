// Stand-in for nopCommerce (written from the plug-in's calls): language service contract.
using Nop.Core.Domain.Localization;

namespace Nop.Services.Localization;

/// <summary>
/// Languages of the store.
/// </summary>
public partial interface ILanguageService
{
    Task<IList<Language>> GetAllLanguagesAsync(bool showHidden = false);

    Task<Language> GetLanguageByIdAsync(int languageId);
}
