// Stand-in for nopCommerce (written from the plug-in's calls): item of the admin shipment form.
using Nop.Web.Framework.Models;

namespace Nop.Web.Areas.Admin.Models.Orders;

/// <summary>
/// An order item in the shipment form.
/// </summary>
public record ShipmentItemModel : BaseNopModel
{
    #region Properties

    public int OrderItemId { get; set; }

    public string ProductName { get; set; }

    public string Sku { get; set; }

    public string AttributeInfo { get; set; }

    public int QuantityOrdered { get; set; }

    /// <summary>
    /// Gets or sets the quantity not yet in a shipment.
    /// </summary>
    public int QuantityToAdd { get; set; }

    /// <summary>
    /// Gets or sets the product's warehouse (used when AvailableWarehouses is empty).
    /// </summary>
    public int WarehouseId { get; set; }

    /// <summary>
    /// Gets the warehouses to choose from (products stocked in several warehouses only).
    /// </summary>
    public IList<WarehouseInfo> AvailableWarehouses { get; } = new List<WarehouseInfo>();

    #endregion

    #region Nested classes

    /// <summary>
    /// Stock of the product in one warehouse.
    /// </summary>
    public record WarehouseInfo : BaseNopModel
    {
        public int WarehouseId { get; set; }

        public int StockQuantity { get; set; }

        public int ReservedQuantity { get; set; }
    }

    #endregion
}
