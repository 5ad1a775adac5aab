// Stand-in for nopCommerce (written from the plug-in's calls): store context of the host's single store.
using Nop.Core.Domain.Stores;
using Nop.Data;

namespace Nop.Core;

/// <summary>
/// The current store is the first store.
/// </summary>
public partial class StoreContext : IStoreContext
{
    private readonly IRepository<Store> _storeRepository;
    private Store _cachedStore;

    public StoreContext(IRepository<Store> storeRepository)
    {
        _storeRepository = storeRepository;
    }

    public async Task<Store> GetCurrentStoreAsync()
    {
        return _cachedStore ??= await _storeRepository.Table
            .OrderBy(store => store.DisplayOrder).ThenBy(store => store.Id)
            .FirstOrDefaultAsync();
    }
}
