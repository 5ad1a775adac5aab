// Stand-in for nopCommerce (written from the plug-in's calls): catalog enums.
namespace Nop.Core.Domain.Catalog;

/// <summary>
/// How a product's stock is kept.
/// </summary>
public enum ManageInventoryMethod
{
    DontManageStock = 0,
    ManageStock = 1,
    ManageStockByAttributes = 2
}

/// <summary>
/// Whether a product can be ordered out of stock.
/// </summary>
public enum BackorderMode
{
    NoBackorders = 0
}

/// <summary>
/// Kind of a product attribute value.
/// </summary>
public enum AttributeValueType
{
    AssociatedToProduct = 10
}
