// Stand-in for nopCommerce (written from the plug-in's calls): admin shipment form model.
using Nop.Web.Framework.Models;

namespace Nop.Web.Areas.Admin.Models.Orders;

/// <summary>
/// Form of a new shipment of an order.
/// </summary>
public record ShipmentModel : BaseNopEntityModel
{
    public int OrderId { get; set; }

    public string CustomOrderNumber { get; set; }

    /// <summary>
    /// Gets the order items that can still be shipped.
    /// </summary>
    public IList<ShipmentItemModel> Items { get; } = new List<ShipmentItemModel>();
}
