// Stand-in for nopCommerce (written from the plug-in's calls): address service over the Address table.
using System.Net;
using Nop.Core.Domain.Common;
using Nop.Data;
using Nop.Services.Directory;

namespace Nop.Services.Common;

/// <summary>
/// Reads and updates Address rows; formats an address as one line.
/// </summary>
public partial class AddressService : IAddressService
{
    #region Fields

    private readonly ICountryService _countryService;
    private readonly IRepository<Address> _addressRepository;
    private readonly IStateProvinceService _stateProvinceService;

    #endregion

    #region Ctor

    public AddressService(ICountryService countryService,
        IRepository<Address> addressRepository,
        IStateProvinceService stateProvinceService)
    {
        _countryService = countryService;
        _addressRepository = addressRepository;
        _stateProvinceService = stateProvinceService;
    }

    #endregion

    #region Methods

    public virtual Task<Address> GetAddressByIdAsync(int addressId)
    {
        return _addressRepository.GetByIdAsync(addressId);
    }

    public virtual async Task UpdateAddressAsync(Address address)
    {
        await _addressRepository.UpdateAsync(address);
    }

    /// <summary>
    /// Street lines, city, county, state, postal code and country, empty parts left out
    /// </summary>
    public virtual async Task<(string Address, IList<string> Parts)> FormatAddressAsync(Address address, int languageId = 0, string separator = ", ", bool htmlEncode = false)
    {
        if (address == null)
            return (string.Empty, new List<string>());

        var stateProvince = await _stateProvinceService.GetStateProvinceByIdAsync(address.StateProvinceId ?? 0);
        var country = await _countryService.GetCountryByIdAsync(address.CountryId ?? 0);
        var parts = new[] { address.Address1, address.Address2, address.City, address.County, stateProvince?.Name, address.ZipPostalCode, country?.Name }
            .Where(part => !string.IsNullOrWhiteSpace(part))
            .Select(part => htmlEncode ? WebUtility.HtmlEncode(part.Trim()) : part.Trim())
            .ToList();

        return (string.Join(separator, parts), parts);
    }

    #endregion
}
