// Stand-in for nopCommerce (written from the plug-in's calls): shipment line entity.
namespace Nop.Core.Domain.Shipping;

/// <summary>
/// One order line (or part of it) in a shipment.
/// </summary>
public partial class ShipmentItem : BaseEntity
{
    public int ShipmentId { get; set; }
    public int OrderItemId { get; set; }
    public int Quantity { get; set; }
    public int WarehouseId { get; set; }
}
