// Stand-in for nopCommerce (written from the plug-in's calls): admin order model factory.
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Shipping;
using Nop.Services.Catalog;
using Nop.Services.Orders;
using Nop.Web.Areas.Admin.Models.Orders;

namespace Nop.Web.Areas.Admin.Factories;

/// <summary>
/// Prepares the admin order models.
/// </summary>
public class OrderModelFactory : IOrderModelFactory
{
    #region Fields

    private readonly IOrderService _orderService;
    private readonly IProductService _productService;

    #endregion

    #region Ctor

    public OrderModelFactory(IOrderService orderService, IProductService productService)
    {
        _orderService = orderService;
        _productService = productService;
    }

    #endregion

    #region Methods

    public virtual async Task<ShipmentModel> PrepareShipmentModelAsync(ShipmentModel model, Shipment shipment, Order order)
    {
        ArgumentNullException.ThrowIfNull(model);
        ArgumentNullException.ThrowIfNull(order);
        // nopCommerce also prepares the model of an existing shipment, and narrows the items to
        // the current vendor's products; this stub throws for any shipment given and lists every
        // ship-enabled item.
        if (shipment != null)
            throw new NotSupportedException("Only the form of a new shipment is prepared.");

        model.OrderId = order.Id;
        model.CustomOrderNumber = order.CustomOrderNumber;

        foreach (var orderItem in await _orderService.GetOrderItemsAsync(order.Id, isShipEnabled: true))
        {
            var quantityToAdd = await _orderService.GetTotalNumberOfItemsCanBeAddedToShipmentAsync(orderItem);
            if (quantityToAdd <= 0)
                continue;

            var product = await _productService.GetProductByIdAsync(orderItem.ProductId);
            if (product == null)
                continue;

            var itemModel = new ShipmentItemModel
            {
                OrderItemId = orderItem.Id,
                ProductName = product.Name,
                Sku = await _productService.FormatSkuAsync(product, orderItem.AttributesXml),
                AttributeInfo = orderItem.AttributeDescription,
                QuantityOrdered = orderItem.Quantity,
                QuantityToAdd = quantityToAdd,
                WarehouseId = product.WarehouseId
            };

            // the warehouse is chosen only for products stocked in several warehouses
            if (product.ManageInventoryMethod == ManageInventoryMethod.ManageStock && product.UseMultipleWarehouses)
            {
                foreach (var inventory in await _productService.GetAllProductWarehouseInventoryRecordsAsync(product.Id))
                {
                    itemModel.AvailableWarehouses.Add(new ShipmentItemModel.WarehouseInfo
                    {
                        WarehouseId = inventory.WarehouseId,
                        StockQuantity = inventory.StockQuantity,
                        ReservedQuantity = inventory.ReservedQuantity
                    });
                }
            }

            model.Items.Add(itemModel);
        }

        return model;
    }

    #endregion
}
