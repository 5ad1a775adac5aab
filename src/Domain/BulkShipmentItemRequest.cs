namespace MelveVo.Plugin.Misc.BulkOrderProcessing.Domain;

/// <summary>
/// One line a bulk shipment posts: the order line, the quantity, and the warehouse.
/// </summary>
public class BulkShipmentItemRequest
{
    #region Properties

    /// <summary>
    /// The order item identifier.
    /// </summary>
    public int OrderItemId { get; set; }

    /// <summary>
    /// The shipment quantity.
    /// </summary>
    public int Quantity { get; set; }

    /// <summary>
    /// The warehouse the stock ships from.
    /// </summary>
    public int WarehouseId { get; set; }

    #endregion
}
