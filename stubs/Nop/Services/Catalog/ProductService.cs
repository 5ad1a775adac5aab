// Stand-in for nopCommerce (written from the plug-in's calls): product service over the catalog tables.
using Nop.Core.Domain.Catalog;
using Nop.Data;

namespace Nop.Services.Catalog;

/// <summary>
/// Reads Product and ProductWarehouseInventory rows.
/// </summary>
public partial class ProductService : IProductService
{
    #region Fields

    private readonly IProductAttributeParser _productAttributeParser;
    private readonly IRepository<Product> _productRepository;
    private readonly IRepository<ProductWarehouseInventory> _productWarehouseInventoryRepository;

    #endregion

    #region Ctor

    public ProductService(IProductAttributeParser productAttributeParser,
        IRepository<Product> productRepository,
        IRepository<ProductWarehouseInventory> productWarehouseInventoryRepository)
    {
        _productAttributeParser = productAttributeParser;
        _productRepository = productRepository;
        _productWarehouseInventoryRepository = productWarehouseInventoryRepository;
    }

    #endregion

    #region Methods

    public virtual Task<Product> GetProductByIdAsync(int productId)
    {
        return _productRepository.GetByIdAsync(productId);
    }

    public virtual async Task<IList<Product>> GetProductsByIdsAsync(int[] productIds)
    {
        if (productIds == null || productIds.Length == 0)
            return new List<Product>();

        return await _productRepository.Table.Where(product => productIds.Contains(product.Id)).ToListAsync();
    }

    public virtual async Task<string> FormatSkuAsync(Product product, string attributesXml = null)
    {
        ArgumentNullException.ThrowIfNull(product);

        var combination = await _productAttributeParser.FindProductAttributeCombinationAsync(product, attributesXml);

        return !string.IsNullOrEmpty(combination?.Sku) ? combination.Sku : product.Sku;
    }

    public virtual async Task<IList<ProductWarehouseInventory>> GetAllProductWarehouseInventoryRecordsAsync(int productId)
    {
        return await _productWarehouseInventoryRepository.Table.Where(record => record.ProductId == productId).OrderBy(record => record.Id).ToListAsync();
    }

    /// <summary>
    /// Takes no reserved-quantity or warehouse arguments, so it always subtracts reservations and
    /// sums every warehouse, as nopCommerce does with its default arguments.
    /// </summary>
    public virtual async Task<int> GetTotalStockQuantityAsync(Product product)
    {
        ArgumentNullException.ThrowIfNull(product);

        if (product.ManageInventoryMethod != ManageInventoryMethod.ManageStock)
            return 0;

        if (!product.UseMultipleWarehouses)
            return product.StockQuantity;

        var records = await GetAllProductWarehouseInventoryRecordsAsync(product.Id);

        return records.Sum(record => record.StockQuantity - record.ReservedQuantity);
    }

    #endregion
}
