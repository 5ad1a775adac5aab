using System.Collections.Generic;
using System.Linq;

namespace MelveVo.Plugin.Misc.BulkOrderProcessing.Domain;

/// <summary>
/// The per-line fulfillment understanding of one order.
/// </summary>
public class FulfillmentResult
{
    #region Properties

    /// <summary>
    /// The order the understanding was read from.
    /// </summary>
    public int OrderId { get; set; }

    /// <summary>
    /// One line per order item.
    /// </summary>
    public List<FulfillmentLine> Lines { get; } = new();

    /// <summary>
    /// True when no line is short.
    /// </summary>
    public bool CanShip => !Lines.Any(line => line.Short > 0);

    /// <summary>
    /// True when no shippable line still has quantity to ship.
    /// </summary>
    public bool NothingToShip => !Lines.Any(line => line.IsShippable && line.ToShip > 0);

    /// <summary>
    /// True when a line is short for the Preorder reason.
    /// </summary>
    public bool HasPreorder => Lines.Any(line => line.Short > 0 && line.Reason == StockShortReason.Preorder);

    /// <summary>
    /// True when a line is short for a reason other than Preorder.
    /// </summary>
    public bool HasStockShortage => Lines.Any(line => line.Short > 0 && line.Reason != StockShortReason.Preorder);

    /// <summary>
    /// The pre-rendered shortage text.
    /// </summary>
    public string ShortageText { get; set; }

    #endregion
}

/// <summary>
/// One order item's fulfillment understanding.
/// </summary>
public class FulfillmentLine
{
    #region Properties

    /// <summary>
    /// The order item id.
    /// </summary>
    public int OrderItemId { get; set; }

    /// <summary>
    /// The product id the line resolves to.
    /// </summary>
    public int ProductId { get; set; }

    /// <summary>
    /// The product sku.
    /// </summary>
    public string Sku { get; set; }

    /// <summary>
    /// The product name.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// True when the product is shippable.
    /// </summary>
    public bool IsShippable { get; set; }

    /// <summary>
    /// The quantity ordered.
    /// </summary>
    public int Ordered { get; set; }

    /// <summary>
    /// The quantity already shipped.
    /// </summary>
    public int Shipped { get; set; }

    /// <summary>
    /// The quantity still to ship.
    /// </summary>
    public int ToShip { get; set; }

    /// <summary>
    /// The available stock, or null when not known.
    /// </summary>
    public int? Available { get; set; }

    /// <summary>
    /// The quantity the stock falls short, zero when fully shippable.
    /// </summary>
    public int Short { get; set; }

    /// <summary>
    /// The reason the line is short.
    /// </summary>
    public StockShortReason Reason { get; set; }

    #endregion
}
