// Stand-in for nopCommerce (written from the plug-in's calls): country service contract.
using Nop.Core.Domain.Directory;

namespace Nop.Services.Directory;

/// <summary>
/// Countries of the store.
/// </summary>
public partial interface ICountryService
{
    Task<Country> GetCountryByIdAsync(int countryId);

    Task<IList<Country>> GetCountriesByIdsAsync(int[] countryIds);
}
