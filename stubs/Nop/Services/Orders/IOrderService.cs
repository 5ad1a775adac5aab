// Stand-in for nopCommerce (written from the plug-in's calls): order service contract.
using Nop.Core.Domain.Orders;

namespace Nop.Services.Orders;

/// <summary>
/// Orders, their items and notes.
/// </summary>
public partial interface IOrderService
{
    Task<Order> GetOrderByIdAsync(int orderId);

    Task<IList<Order>> GetOrdersByIdsAsync(int[] orderIds);

    Task UpdateOrderAsync(Order order);

    Task<IList<OrderItem>> GetOrderItemsAsync(int orderId, bool? isShipEnabled = null);

    Task<int> GetTotalNumberOfItemsCanBeAddedToShipmentAsync(OrderItem orderItem);

    Task InsertOrderNoteAsync(OrderNote orderNote);
}
