// Stand-in for nopCommerce (written from the plug-in's calls): language service over the Language table.
using Nop.Core.Domain.Localization;
using Nop.Data;

namespace Nop.Services.Localization;

/// <summary>
/// Reads Language rows; hidden (unpublished) languages only on request.
/// </summary>
public partial class LanguageService : ILanguageService
{
    #region Fields

    private readonly IRepository<Language> _languageRepository;

    #endregion

    #region Ctor

    public LanguageService(IRepository<Language> languageRepository)
    {
        _languageRepository = languageRepository;
    }

    #endregion

    #region Methods

    public virtual async Task<IList<Language>> GetAllLanguagesAsync(bool showHidden = false)
    {
        return await _languageRepository.Table.Where(language => showHidden || language.Published).OrderBy(language => language.Id).ToListAsync();
    }

    public virtual Task<Language> GetLanguageByIdAsync(int languageId)
    {
        return _languageRepository.GetByIdAsync(languageId);
    }

    #endregion
}
