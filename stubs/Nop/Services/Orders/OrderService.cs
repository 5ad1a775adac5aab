// Stand-in for nopCommerce (written from the plug-in's calls): order service over the order tables.
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Shipping;
using Nop.Data;

namespace Nop.Services.Orders;

/// <summary>
/// Reads and writes Order, OrderItem and OrderNote rows.
/// </summary>
public partial class OrderService : IOrderService
{
    #region Fields

    private readonly IRepository<Order> _orderRepository;
    private readonly IRepository<OrderItem> _orderItemRepository;
    private readonly IRepository<OrderNote> _orderNoteRepository;
    private readonly IRepository<Product> _productRepository;
    private readonly IRepository<ShipmentItem> _shipmentItemRepository;

    #endregion

    #region Ctor

    public OrderService(IRepository<Order> orderRepository,
        IRepository<OrderItem> orderItemRepository,
        IRepository<OrderNote> orderNoteRepository,
        IRepository<Product> productRepository,
        IRepository<ShipmentItem> shipmentItemRepository)
    {
        _orderRepository = orderRepository;
        _orderItemRepository = orderItemRepository;
        _orderNoteRepository = orderNoteRepository;
        _productRepository = productRepository;
        _shipmentItemRepository = shipmentItemRepository;
    }

    #endregion

    #region Methods

    public virtual Task<Order> GetOrderByIdAsync(int orderId)
    {
        return _orderRepository.GetByIdAsync(orderId);
    }

    public virtual async Task<IList<Order>> GetOrdersByIdsAsync(int[] orderIds)
    {
        if (orderIds == null || orderIds.Length == 0)
            return new List<Order>();

        var orders = await _orderRepository.Table.Where(order => orderIds.Contains(order.Id)).ToListAsync();

        // keep the order of the ids asked for
        return orderIds.Select(id => orders.FirstOrDefault(order => order.Id == id)).Where(order => order != null).ToList();
    }

    public virtual async Task UpdateOrderAsync(Order order)
    {
        await _orderRepository.UpdateAsync(order);
    }

    /// <summary>
    /// Filters only by order and by the product's ship-enabled flag. nopCommerce's method also
    /// takes non-returnable and vendor filters, so a vendor's items are not narrowed here.
    /// </summary>
    public virtual async Task<IList<OrderItem>> GetOrderItemsAsync(int orderId, bool? isShipEnabled = null)
    {
        var query = from orderItem in _orderItemRepository.Table
                    join product in _productRepository.Table on orderItem.ProductId equals product.Id
                    where orderItem.OrderId == orderId && (isShipEnabled == null || product.IsShipEnabled == isShipEnabled.Value)
                    orderby orderItem.Id
                    select orderItem;

        return await query.ToListAsync();
    }

    public virtual async Task<int> GetTotalNumberOfItemsCanBeAddedToShipmentAsync(OrderItem orderItem)
    {
        ArgumentNullException.ThrowIfNull(orderItem);

        var inShipments = (await _shipmentItemRepository.Table.Where(item => item.OrderItemId == orderItem.Id).Select(item => item.Quantity).ToListAsync()).Sum();

        return Math.Max(orderItem.Quantity - inShipments, 0);
    }

    public virtual async Task InsertOrderNoteAsync(OrderNote orderNote)
    {
        await _orderNoteRepository.InsertAsync(orderNote);
    }

    #endregion
}
