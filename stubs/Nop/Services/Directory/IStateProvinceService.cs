// Stand-in for nopCommerce (written from the plug-in's calls): state/province service contract.
using Nop.Core.Domain.Directory;

namespace Nop.Services.Directory;

/// <summary>
/// States and provinces of countries.
/// </summary>
public partial interface IStateProvinceService
{
    Task<StateProvince> GetStateProvinceByIdAsync(int stateProvinceId);
}
