// Stand-in for nopCommerce (written from the plug-in's calls): order placed event.
namespace Nop.Core.Domain.Orders;

/// <summary>
/// Published after an order is placed.
/// </summary>
public partial class OrderPlacedEvent
{
    public OrderPlacedEvent(Order order)
    {
        Order = order;
    }

    public Order Order { get; }
}
