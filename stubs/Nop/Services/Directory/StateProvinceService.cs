// Stand-in for nopCommerce (written from the plug-in's calls): state/province service over the StateProvince table.
using Nop.Core.Domain.Directory;
using Nop.Data;

namespace Nop.Services.Directory;

/// <summary>
/// Reads StateProvince rows.
/// </summary>
public partial class StateProvinceService : IStateProvinceService
{
    #region Fields

    private readonly IRepository<StateProvince> _stateProvinceRepository;

    #endregion

    #region Ctor

    public StateProvinceService(IRepository<StateProvince> stateProvinceRepository)
    {
        _stateProvinceRepository = stateProvinceRepository;
    }

    #endregion

    #region Methods

    public virtual Task<StateProvince> GetStateProvinceByIdAsync(int stateProvinceId)
    {
        return _stateProvinceRepository.GetByIdAsync(stateProvinceId);
    }

    #endregion
}
