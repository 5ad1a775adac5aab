// Stand-in for nopCommerce (written from the plug-in's calls): product service contract.
using Nop.Core.Domain.Catalog;

namespace Nop.Services.Catalog;

/// <summary>
/// Products, their SKUs and stock.
/// </summary>
public partial interface IProductService
{
    Task<Product> GetProductByIdAsync(int productId);

    Task<IList<Product>> GetProductsByIdsAsync(int[] productIds);

    Task<string> FormatSkuAsync(Product product, string attributesXml = null);

    Task<IList<ProductWarehouseInventory>> GetAllProductWarehouseInventoryRecordsAsync(int productId);

    Task<int> GetTotalStockQuantityAsync(Product product);
}
