// Stand-in for nopCommerce (written from the plug-in's calls): shipment service over the Shipment tables.
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Shipping;
using Nop.Data;
using Nop.Services.Shipping.Tracking;

namespace Nop.Services.Shipping;

/// <summary>
/// Reads and writes Shipment and ShipmentItem rows.
/// </summary>
public partial class ShipmentService : IShipmentService
{
    #region Fields

    private readonly IRepository<OrderItem> _orderItemRepository;
    private readonly IRepository<Shipment> _shipmentRepository;
    private readonly IRepository<ShipmentItem> _shipmentItemRepository;

    #endregion

    #region Ctor

    public ShipmentService(IRepository<OrderItem> orderItemRepository,
        IRepository<Shipment> shipmentRepository,
        IRepository<ShipmentItem> shipmentItemRepository)
    {
        _orderItemRepository = orderItemRepository;
        _shipmentRepository = shipmentRepository;
        _shipmentItemRepository = shipmentItemRepository;
    }

    #endregion

    #region Methods

    public virtual async Task<IList<Shipment>> GetShipmentsByOrderIdAsync(int orderId, bool? shipped = null)
    {
        return await _shipmentRepository.Table
            .Where(shipment => shipment.OrderId == orderId && (shipped == null || shipment.ShippedDateUtc.HasValue == shipped.Value))
            .OrderBy(shipment => shipment.Id)
            .ToListAsync();
    }

    public virtual async Task InsertShipmentAsync(Shipment shipment)
    {
        await _shipmentRepository.InsertAsync(shipment);
    }

    public virtual async Task UpdateShipmentAsync(Shipment shipment)
    {
        await _shipmentRepository.UpdateAsync(shipment);
    }

    public virtual async Task InsertShipmentItemAsync(ShipmentItem shipmentItem)
    {
        await _shipmentItemRepository.InsertAsync(shipmentItem);
    }

    public virtual async Task<int> GetQuantityInShipmentsAsync(Product product, int warehouseId, bool ignoreShipped, bool ignoreDelivered)
    {
        ArgumentNullException.ThrowIfNull(product);

        // Counts shipment items of every order for any product. nopCommerce leaves out deleted and
        // cancelled orders and gives 0 unless the product manages stock over multiple warehouses.
        var quantities = from shipmentItem in _shipmentItemRepository.Table
                         join shipment in _shipmentRepository.Table on shipmentItem.ShipmentId equals shipment.Id
                         join orderItem in _orderItemRepository.Table on shipmentItem.OrderItemId equals orderItem.Id
                         where orderItem.ProductId == product.Id && shipmentItem.WarehouseId == warehouseId
                             && (!ignoreShipped || !shipment.ShippedDateUtc.HasValue)
                             && (!ignoreDelivered || !shipment.DeliveryDateUtc.HasValue)
                         select shipmentItem.Quantity;

        return (await quantities.ToListAsync()).Sum();
    }

    public virtual Task<IShipmentTracker> GetShipmentTrackerAsync(Shipment shipment)
    {
        // no carrier tracker is installed: the tracker knows no URL
        return Task.FromResult<IShipmentTracker>(new NoUrlShipmentTracker());
    }

    #endregion

    #region Nested class

    private sealed class NoUrlShipmentTracker : IShipmentTracker
    {
        public Task<string> GetUrlAsync(string trackingNumber, Shipment shipment = null) => Task.FromResult<string>(null);
    }

    #endregion
}
