// Stand-in for nopCommerce (written from the plug-in's calls): shipment entity.
namespace Nop.Core.Domain.Shipping;

/// <summary>
/// A shipment of (part of) an order.
/// </summary>
public partial class Shipment : BaseEntity
{
    public int OrderId { get; set; }
    public string TrackingNumber { get; set; }
    public decimal? TotalWeight { get; set; }
    public DateTime? ShippedDateUtc { get; set; }
    public DateTime? ReadyForPickupDateUtc { get; set; }
    public DateTime? DeliveryDateUtc { get; set; }
    public string AdminComment { get; set; }
    public DateTime CreatedOnUtc { get; set; }
}
