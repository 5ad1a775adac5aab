// Stand-in for nopCommerce (written from the plug-in's calls): store context.
using Nop.Core.Domain.Stores;

namespace Nop.Core;

/// <summary>
/// The current store.
/// </summary>
public partial interface IStoreContext
{
    Task<Store> GetCurrentStoreAsync();
}
