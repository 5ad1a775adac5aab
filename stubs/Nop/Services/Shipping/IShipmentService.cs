// Stand-in for nopCommerce (written from the plug-in's calls): shipment service contract.
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Shipping;
using Nop.Services.Shipping.Tracking;

namespace Nop.Services.Shipping;

/// <summary>
/// Shipments of orders and their items.
/// </summary>
public partial interface IShipmentService
{
    Task<IList<Shipment>> GetShipmentsByOrderIdAsync(int orderId, bool? shipped = null);

    Task InsertShipmentAsync(Shipment shipment);

    Task UpdateShipmentAsync(Shipment shipment);

    Task InsertShipmentItemAsync(ShipmentItem shipmentItem);

    Task<int> GetQuantityInShipmentsAsync(Product product, int warehouseId, bool ignoreShipped, bool ignoreDelivered);

    Task<IShipmentTracker> GetShipmentTrackerAsync(Shipment shipment);
}
