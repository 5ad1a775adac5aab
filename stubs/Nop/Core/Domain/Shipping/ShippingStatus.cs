// Stand-in for nopCommerce (written from the plug-in's calls): shipping status.
namespace Nop.Core.Domain.Shipping;

/// <summary>
/// Shipping status (stored as Order.ShippingStatusId).
/// </summary>
public enum ShippingStatus
{
    ShippingNotRequired = 10,
    NotYetShipped = 20,
    PartiallyShipped = 25,
    Shipped = 30,
    Delivered = 40
}
