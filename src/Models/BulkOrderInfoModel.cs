/*
 * Plain classes describing one order: payment, customer name and email, line items, totals as name
 * and value string pairs, checkout attributes and shipments, with prices and totals held as
 * strings.
 */
namespace MelveVo.Plugin.Misc.BulkOrderProcessing.Models;

public class BulkOrderInfoModel
{
    /// <summary>
    /// Items, Totals and Shipments start as empty lists so callers can add to them without null
    /// checks.
    /// </summary>
    public BulkOrderInfoModel()
    {
        Items = new List<BulkOrderInfoItemModel>();
        Totals = new List<(string Name, string Value)>();
        Shipments = new List<BulkShipmentInfoModel>();
    }

    public BulkPaymentModel Payment { get; set; }
    public string CustomerName { get; set; }
    public string CustomerEmail { get; set; }
    public IList<BulkOrderInfoItemModel> Items { get; set; }
    public IList<(string Name, string Value)> Totals { get; set; }
    public string CheckoutAttributes { get; set; }
    public IList<BulkShipmentInfoModel> Shipments { get; set; }
}

public class BulkOrderInfoItemModel
{
    public string Name { get; set; }
    public string Sku { get; set; }
    public string UnitPrice { get; set; }
    /// <summary>
    /// Initialised inline, so each new item starts with an empty attribute list.
    /// </summary>
    public IList<string> Attributes { get; set; } = new List<string>();
    public int Quantity { get; set; }
    public string Total { get; set; }
}
