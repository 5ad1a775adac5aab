// Stand-in for nopCommerce (written from the plug-in's calls): stock of a product in a warehouse.
namespace Nop.Core.Domain.Catalog;

/// <summary>
/// Stock of a product in one warehouse.
/// </summary>
public partial class ProductWarehouseInventory : BaseEntity
{
    public int ProductId { get; set; }
    public int WarehouseId { get; set; }
    public int StockQuantity { get; set; }
    public int ReservedQuantity { get; set; }
}
