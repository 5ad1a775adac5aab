// Stand-in for nopCommerce (written from the plug-in's calls): product attribute combination entity.
namespace Nop.Core.Domain.Catalog;

/// <summary>
/// Stock of one attribute combination of a product.
/// </summary>
public partial class ProductAttributeCombination : BaseEntity
{
    public int ProductId { get; set; }
    public string AttributesXml { get; set; }
    public string Sku { get; set; }
    public int StockQuantity { get; set; }
    public bool AllowOutOfStockOrders { get; set; }
}
