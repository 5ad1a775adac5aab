// Stand-in for nopCommerce (written from the plug-in's calls): store service contract.
using Nop.Core.Domain.Stores;

namespace Nop.Services.Stores;

/// <summary>
/// Stores of the installation.
/// </summary>
public partial interface IStoreService
{
    Task<IList<Store>> GetAllStoresAsync();
}
