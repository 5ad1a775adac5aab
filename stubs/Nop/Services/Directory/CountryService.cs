// Stand-in for nopCommerce (written from the plug-in's calls): country service over the Country table.
using Nop.Core.Domain.Directory;
using Nop.Data;

namespace Nop.Services.Directory;

/// <summary>
/// Reads Country rows.
/// </summary>
public partial class CountryService : ICountryService
{
    #region Fields

    private readonly IRepository<Country> _countryRepository;

    #endregion

    #region Ctor

    public CountryService(IRepository<Country> countryRepository)
    {
        _countryRepository = countryRepository;
    }

    #endregion

    #region Methods

    public virtual Task<Country> GetCountryByIdAsync(int countryId)
    {
        return _countryRepository.GetByIdAsync(countryId);
    }

    public virtual async Task<IList<Country>> GetCountriesByIdsAsync(int[] countryIds)
    {
        if (countryIds == null || countryIds.Length == 0)
            return new List<Country>();

        return await _countryRepository.Table.Where(country => countryIds.Contains(country.Id)).ToListAsync();
    }

    #endregion
}
