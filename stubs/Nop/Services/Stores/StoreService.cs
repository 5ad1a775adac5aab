// Stand-in for nopCommerce (written from the plug-in's calls): store service over the Store table.
using Nop.Core.Domain.Stores;
using Nop.Data;

namespace Nop.Services.Stores;

/// <summary>
/// Reads Store rows.
/// </summary>
public partial class StoreService : IStoreService
{
    #region Fields

    private readonly IRepository<Store> _storeRepository;

    #endregion

    #region Ctor

    public StoreService(IRepository<Store> storeRepository)
    {
        _storeRepository = storeRepository;
    }

    #endregion

    #region Methods

    public virtual async Task<IList<Store>> GetAllStoresAsync()
    {
        return await _storeRepository.Table.OrderBy(store => store.DisplayOrder).ThenBy(store => store.Id).ToListAsync();
    }

    #endregion
}
