// Stand-in for nopCommerce (written from the plug-in's calls): order line entity.
namespace Nop.Core.Domain.Orders;

/// <summary>
/// One line of an order.
/// </summary>
public partial class OrderItem : BaseEntity
{
    public int OrderId { get; set; }
    public int ProductId { get; set; }
    public int Quantity { get; set; }
    public decimal UnitPriceInclTax { get; set; }
    public decimal UnitPriceExclTax { get; set; }
    public decimal PriceInclTax { get; set; }
    public decimal PriceExclTax { get; set; }
    public string AttributeDescription { get; set; }
    public string AttributesXml { get; set; }
    public decimal? ItemWeight { get; set; }
}
