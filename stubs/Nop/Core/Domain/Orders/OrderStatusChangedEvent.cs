// Stand-in for nopCommerce (written from the plug-in's calls): order status changed event.
namespace Nop.Core.Domain.Orders;

/// <summary>
/// Published after an order's status changed.
/// </summary>
public partial class OrderStatusChangedEvent
{
    public OrderStatusChangedEvent(Order order, OrderStatus previousOrderStatus)
    {
    }
}
