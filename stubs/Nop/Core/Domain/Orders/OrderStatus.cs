// Stand-in for nopCommerce (written from the plug-in's calls): order status.
namespace Nop.Core.Domain.Orders;

/// <summary>
/// Order status (stored as Order.OrderStatusId).
/// </summary>
public enum OrderStatus
{
    Pending = 10,
    Processing = 20,
    Complete = 30,
    Cancelled = 40
}
