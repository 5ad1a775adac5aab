// Stand-in for nopCommerce (written from the plug-in's calls): address service contract.
using Nop.Core.Domain.Common;

namespace Nop.Services.Common;

/// <summary>
/// Addresses of customers and orders.
/// </summary>
public partial interface IAddressService
{
    Task<Address> GetAddressByIdAsync(int addressId);

    Task UpdateAddressAsync(Address address);

    Task<(string Address, IList<string> Parts)> FormatAddressAsync(Address address, int languageId = 0, string separator = ", ", bool htmlEncode = false);
}
